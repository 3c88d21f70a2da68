# meta: {}
namespace a:
    def f():
        pa$$ss
