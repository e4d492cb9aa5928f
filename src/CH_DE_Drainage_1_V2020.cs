using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Subassembly
{
		internal class CH_DE_Drainage_1_V2020
		{
			static object _subassemblyProxy = null;
			static MethodInfo _DrawMethod = null;
			static MethodInfo _GetLogicalNamesMethod = null;
			static MethodInfo _GetInputParametersMethod = null;
			static MethodInfo _GetOutputParametersMethod = null;

			/// <summary>
			/// The static constructor runs once per AppDomain, before the first use of this class.
			/// It rebuilds the proxy dll if needed and then binds the shared proxy instance.
			/// </summary>
			static CH_DE_Drainage_1_V2020()
			{
				var currentDllFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				var dllFile = Path.Combine(currentDllFolderPath, "27c9038625b147ab9499e8ede23130cd_Proxy.dll");

				var civilAppPath = Path.GetDirectoryName(Application.ExecutablePath);
				var templateFile = Path.Combine(civilAppPath, "ProxyDllTemplate.tpl");

				bool toBeCompiled = false;
				if (File.Exists(dllFile))
				{
					// The dll exists.  If the template is newer, the dll will be recompiled.
					if (File.Exists(templateFile))
					{
						var modifiedTime = File.GetLastWriteTime(dllFile);
						var templateFileModified = File.GetLastWriteTime(templateFile);
						// The dll is recompiled only when the template was written strictly later
						// than it. Equal timestamps keep the existing dll.
						if (modifiedTime < templateFileModified)
							toBeCompiled = true;
					}
					else
						toBeCompiled = false;  // The dll exists and there is no template.
				}
				else
					toBeCompiled = true;  // The dll does not exist.  It will be created.

				if (toBeCompiled)
				{
					// The template has been modified or the dll has not been created yet.
					// Read the source codes from the template file.
					var sourceCodes = File.ReadAllText(templateFile);

					// Replace the place holders in proxy template with right subassembly's name.
					sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Drainage_1_V2020");
					sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "27c9038625b147ab9499e8ede23130cd");
					sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.613.0");

					// List the referenced .Net framework assemblies the new code is compiled against.
					string[] assembliesReferenced;
					var microsoftCSharp = @"Microsoft.CSharp.dll";
					var windowsForm = @"System.Windows.Forms.dll";
					var systemDll = @"System.dll";

					assembliesReferenced = new string[] {windowsForm, microsoftCSharp, systemDll};

					// Compile and replace existing dll.
					if (File.Exists(dllFile))
						File.Delete(dllFile);
					CompileCodes(sourceCodes, assembliesReferenced, dllFile);
				}
				// This runs whether or not a compile happened, so an existing dll is reused as is.
				InitializeMethods(dllFile);
			}

			private static void InitializeMethods(string dllFile)
			{
				try
				{
					// An assembly loaded into the AppDomain keeps its file in use, so any delete
					// and recompile must happen before this load.
					var assembly = Assembly.LoadFrom(dllFile);
					// Passing true makes a missing type throw, which skips all binding below.
					var type = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Drainage_1_V2020", true);
					_DrawMethod = type.GetMethod("Draw");
					_GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
					_GetInputParametersMethod = type.GetMethod("GetInputParameters");
					_GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
					_subassemblyProxy = Activator.CreateInstance(type);
				}
				catch (Exception)
				{
					throw;
				}
			}

			private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
			{
				// Set up the compiler parameters for the new dll.
				var objCompilerParameters = new System.CodeDom.Compiler.CompilerParameters(
				assembliesReferenced, outputDLLPath, true);
				objCompilerParameters.GenerateExecutable = false;

				var codeDomProvider = new Microsoft.CSharp.CSharpCodeProvider();
				try
				{
					var compilerResults = codeDomProvider.CompileAssemblyFromSource(
					objCompilerParameters, sourceCodes);
					if (compilerResults.Errors.HasErrors)
					{
						// Compiler warnings alone do not stop the build; only errors throw here.
						throw new ApplicationException("Failed to compile assembly from source!" + string.Join(Environment.NewLine, compilerResults.Errors.Cast<System.CodeDom.Compiler.CompilerError>()));
					}
				}
				finally
				{
					codeDomProvider?.Dispose();
				}
			}


			/// <summary>
			/// Every instance forwards to the one static proxy object, and the invoked method's
			/// return value is discarded.
			/// </summary>
			public void Draw()
			{
				_DrawMethod.Invoke(_subassemblyProxy, null);
			}

			public void GetLogicalNames()
			{
				_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
			}

			public void GetOutputParameters()
			{
				_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
			}

			public void GetInputParameters()
			{
				_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
			}
			

		}
	}
