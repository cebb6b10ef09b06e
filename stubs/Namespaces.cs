// Stand-in for the Prime31 and SimpleJSON plugins: only their namespaces, for the using lines.
namespace Prime31
{
}

namespace SimpleJSON
{
}
