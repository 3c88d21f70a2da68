# meta: {}
namespace a:
    def f(x):
        Detect({|error_OnlyFunctionArgumentsCanBePassedToDetect:y|}, XSS, Url)
        Detect(x, {|error_UnknownVulnerabilityType:XSSS|}, Url)
        Detect(x, XSS, {|error_UnknownPvoGrammar:Uri|})
