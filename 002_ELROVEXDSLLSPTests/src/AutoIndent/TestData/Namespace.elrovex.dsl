# meta: {}
namespace a:
$$
