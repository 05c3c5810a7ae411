// Stand-in for MoreMountains.Tools' inspector attributes: [Separator] only draws a line in the editor, so it does nothing.
namespace MoreMountains.Tools
{
    public class SeparatorAttribute : System.Attribute
    {
        public SeparatorAttribute(string title = "")
        {
        }
    }
}
