/*
 * A storyboard-registered view controller that forwards view loading and its represented object to
 * NSViewController unchanged, adding no behaviour of its own.
 */
using System;
using AppKit;
using Foundation;

namespace EmbroideryApp.macOs
{
    [Register("ViewController")]
    public class ViewController : NSViewController
    {
        public ViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
            }
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }

}
