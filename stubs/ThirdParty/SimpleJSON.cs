// Stand-in for the SimpleJSON library (namespace SimpleJSON). The game only imports the namespace,
// so it holds one marker class to make the namespace exist.
namespace SimpleJSON
{
	internal class SimpleJSONNamespaceMarker
	{
	}
}
