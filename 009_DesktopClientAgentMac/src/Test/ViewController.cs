/*
 * Empty registered view controller shell with no behavior.
 */
using AppKit;
using Foundation;

namespace Test
{
    [Register ("ViewController")]
    class ViewController
    {
        void ReleaseDesignerOutlets ()
        {
        }

        public ViewController ()
        {
        }
    }
}
