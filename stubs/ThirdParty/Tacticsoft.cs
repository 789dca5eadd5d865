// Stand-in for the Tacticsoft TableView library: only the cell base class, which the game's
// CustomiseMonoCategoryCell derives from without using any of its members.
using UnityEngine;

namespace Tacticsoft
{
	public class TableViewCell : MonoBehaviour
	{
	}
}
