/*
 * Holds one name and text pair as two settable strings.
 */
using System.Windows.Forms;

namespace SylaRix
{
    internal class textboxData
    {
        public string name { get; set; }
        public string text { get; set; }
    }
}
