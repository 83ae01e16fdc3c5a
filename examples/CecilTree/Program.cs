namespace CecilTree {
	using System;
	using System.IO;
	using ActiproSoftware.Text.Languages.DotNet.Cecil;

	/// <summary>
	/// Prints the name, references and namespace tree of the assembly named on the command line.
	/// </summary>
	internal static class Program {

		private static int Main(string[] args) {
			if (args.Length != 1) {
				Console.Error.WriteLine("usage: CecilTree <assembly file>");
				return 2;
			}
			try {
				var repository = new CecilAssemblyRepository(Path.GetTempPath());
				var assembly = repository.LoadFrom(args[0]);
				Console.Write(assembly.ToTreeString());
				return assembly.HasLoadErrors ? 1 : 0;
			}
			catch (Exception ex) when (ex is IOException || ex is BadImageFormatException) {
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
