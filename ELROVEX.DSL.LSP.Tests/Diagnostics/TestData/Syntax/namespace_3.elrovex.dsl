# meta: {}
{|error_SyntaxGeneral:namespace|}
namespace b:
    def f():
        pass
