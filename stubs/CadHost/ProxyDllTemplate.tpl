// Stand-in for the CAD host's proxy template: each call prints its name and the filled-in placeholders.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		static void Say(string call)
		{
			Console.WriteLine(call + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
		}

		public void Draw() { Say("Draw"); }
		public void GetLogicalNames() { Say("GetLogicalNames"); }
		public void GetInputParameters() { Say("GetInputParameters"); }
		public void GetOutputParameters() { Say("GetOutputParameters"); }
	}
}
