/*
 * Resolves per-namespace folders beside the test sources: TestData for input and expected files,
 * and TestTemp for files written during a run. Both methods derive the folder from the running
 * test class's namespace and the working directory. Both throw if the namespace is not below
 * ELROVEX.DSL.LSP.Tests.
 */
namespace ELROVEX.DSL.LSP.Tests.Utils;

public class TestDirectoriesUtils
{
	public static string GetCurrentNamespaceTestDataPath()
	{
		var currNamespace = TestContext.Current.TestClass.TestClassNamespace;
		// The trailing dot in the prefix also rejects the root namespace ELROVEX.DSL.LSP.Tests
		// itself.
		if (!currNamespace.StartsWith("ELROVEX.DSL.LSP.Tests."))
			throw new InvalidOperationException("Test class must be in ELROVEX.DSL.LSP.Tests namespace");


		// For example, namespace "ELROVEX.DSL.LSP.Tests.Unit.Foo" maps to "Unit/Foo/TestData/".
		var relativeDir = currNamespace[("ELROVEX.DSL.LSP.Tests.".Length)..].Replace(".", "/");

		// Assumes the working directory is three levels below the project folder, as in
		// bin/Debug/net10.0.
		var projectDirPath = Directory.GetParent(Environment.CurrentDirectory)!.Parent!.Parent!.FullName;
		return Path.Combine(projectDirPath, relativeDir, "TestData/");
	}

	public static string GetCurrentNamespaceTestTempPath()
	{
		var currNamespace = TestContext.Current.TestClass.TestClassNamespace;
		if (!currNamespace.StartsWith("ELROVEX.DSL.LSP.Tests."))
			throw new InvalidOperationException("Test class must be in ELROVEX.DSL.LSP.Tests namespace");

		var relativeDir = currNamespace[("ELROVEX.DSL.LSP.Tests.".Length)..].Replace(".", "/");
		var projectDirPath = Directory.GetParent(Environment.CurrentDirectory)!.Parent!.Parent!.FullName;
		var result = Path.Combine(projectDirPath, relativeDir, "TestTemp/");
		// CreateDirectory does nothing if the folder already exists, so repeated calls are
		// harmless.
		Directory.CreateDirectory(result);
		return result;
	}
}
