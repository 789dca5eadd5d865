// Stand-in for the DOTween library (namespace DG.Tweening). The game only imports the namespace,
// so it holds one marker class to make the namespace exist.
namespace DG.Tweening
{
	internal class DOTweenNamespaceMarker
	{
	}
}
