// Stand-in for the product, SpTools.exe, which this repo does not hold: prints its version and ends.
using System;
using System.Reflection;

class Program
{
	static void Main()
	{
		Console.WriteLine("SpTools " + Assembly.GetExecutingAssembly().GetName().Version);
	}
}
