# meta: {}
namespace a:
    d$$ef f():
        pass
