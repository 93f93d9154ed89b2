using System.Windows.Forms;

namespace Griffin.Appcasting
{
}
