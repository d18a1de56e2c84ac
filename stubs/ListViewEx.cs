// Stand-in for the outside ListViewEx control, which no package registry serves: FrmMain and
// FrmIpExport use only ListView's own members on it, so it is a plain ListView.
using System.Windows.Forms;

namespace ListViewEx
{
    public class ListViewEx : ListView
    {
    }
}
