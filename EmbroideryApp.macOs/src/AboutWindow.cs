using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace EmbroideryApp.macOs
{
    /// <summary>
    /// Window class loaded from the AboutWindow XIB; it adds nothing to NSWindow.
    /// </summary>
    [Register("AboutWindow")]
    public class AboutWindow:NSWindow
    {
        
        #region Constructors

        // Called when created from unmanaged code
        public AboutWindow(IntPtr handle) : base(handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AboutWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

      
        #endregion
    }
}
