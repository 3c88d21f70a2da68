/*
 * Asserts that an ActualTestResult, once formatted, matches an expected file, ignoring trailing
 * '\n' characters on both. Inside Rider, the actual text is saved under the namespace's TestTemp
 * folder and a compare line naming both files is printed before the test fails. Elsewhere,
 * FluentAssertions reports the difference.
 */
using Xunit;

namespace ELROVEX.DSL.LSP.Tests.Utils;

public static class TestDataComparer
{
    public static void AssertTextEquals(string expectedFilePath, ActualTestResult actual)
    {
        var actualText = actual.FormatString();
        var expectedText = File.ReadAllText(expectedFilePath);

        if (AreTextsEquals(expectedText, actualText))
        {
            return;
        }

        var isRunFromRider = Environment.GetEnvironmentVariable("RESHARPER_HOST") == "Rider";
        if (isRunFromRider)
        {
            var testName = TestContext.Current.TestCase?.TestCaseDisplayName ?? TestContext.Current.TestClass.TestClassSimpleName;
            // These characters are replaced with '_' so that the test name can serve as a file
            // name.
            testName = testName.Replace(":", "_").Replace("\"", "_").Replace("/", "_").Replace("\\", "_");
            
            var tempFileForDiff = TestDirectoriesUtils.GetCurrentNamespaceTestTempPath() + "/" + testName + "-actual.elrovex.dsl";
            File.WriteAllText(tempFileForDiff, actualText);

            Console.WriteLine($"Compare(Rider): \"file:///{tempFileForDiff}\",\"file:///{expectedFilePath}\"");
            
            Assert.Fail(null);
        }
        else
        {
            actualText.Should().Be(expectedText, "texts are different!");
        }
    }
    
    private static bool AreTextsEquals(string left, string right)
    {
        // Only '\n' is trimmed, so a trailing "\r\n" still leaves a '\r' that makes the texts
        // differ.
        return left.TrimEnd('\n') == right.TrimEnd('\n');
    }
}
