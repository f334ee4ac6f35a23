// Stands in for the game's random-map host, which can't be had here: it creates the map script with
// the NAME=VALUE variables it is given, calls Main() and prints the map that Main leaves.
using System;

public static class Host
{
	/// <summary>
	/// A new RMScript holding the variables given as NAME=VALUE.
	/// </summary>
	public static RMScript CreateScript(string[] args)
	{
		RMScript script = new RMScript();
		foreach (string strArg in args)
		{
			int nSplit = strArg.IndexOf('=');
			script.m_Variables[strArg.Substring(0, nSplit)] = strArg.Substring(nSplit + 1);
		}
		return script;
	}

	public static int Main(string[] args)
	{
		int nExitCode = 0;
		try
		{
			CreateScript(args).Main();
		}
		catch (Exception e)
		{
			Console.WriteLine("Main failed: " + e.Message);
			nExitCode = 1;
		}

		Console.WriteLine("Status: " + RandomMap.m_StatusText + " (" + RandomMap.m_StatusProgress + ")");
		Console.WriteLine("Log:");
		RandomMap.m_Log.ForEach(strLine => Console.WriteLine("  " + strLine));
		Console.WriteLine("Units:");
		for (int i = 0; i < RandomMap.m_Units.Count; i++)
		{
			Console.WriteLine("  #" + i + " " + RandomMap.m_Units[i].Proto + " of player " + RandomMap.m_Units[i].Player + " at " + RandomMap.GetTriggerLocationString(RandomMap.m_Units[i].X, RandomMap.m_Units[i].Z));
		}
		Console.WriteLine("Triggers:");
		foreach (Trigger trigger in RandomMap.m_Triggers)
		{
			Console.WriteLine("  #" + trigger.ID + " " + trigger);
			trigger.Conditions.ForEach(condition => Console.WriteLine("    if " + condition));
			trigger.Effects.ForEach(effect => Console.WriteLine("    do " + effect));
		}
		return nExitCode;
	}
}
