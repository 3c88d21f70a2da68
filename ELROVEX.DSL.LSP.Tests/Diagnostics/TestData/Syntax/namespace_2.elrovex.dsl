# meta: {}
namespace a:{|error_SyntaxBodyExpected:|}
