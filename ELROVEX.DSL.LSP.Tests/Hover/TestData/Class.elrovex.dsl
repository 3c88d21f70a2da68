# meta: {}
namespace a:
    cl$$ass C:
        pass
