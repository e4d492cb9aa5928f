// Stand-in for the CAD host program: loads a subassembly dll and calls its class as the host does.
using System;
using System.IO;
using System.Reflection;

namespace CadHost
{
	class Program
	{
		static void Main(string[] args)
		{
			var assembly = Assembly.LoadFrom(args[0]);
			var type = assembly.GetType("Subassembly." + Path.GetFileNameWithoutExtension(args[0]), true);
			// The subassembly class is internal, so its constructor is non-public.
			var subassembly = Activator.CreateInstance(type, true);
			foreach (var name in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
				type.GetMethod(name).Invoke(subassembly, null);
		}
	}
}
