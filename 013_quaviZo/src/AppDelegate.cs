/*
 * Sets up the Mac Catalyst app delegate. At launch it writes text-input flags to the app's user
 * defaults and subscribes to string messages, and only after that does it hand off to the MAUI
 * launch. Whenever the system builds the menu bar, it strips the standard menus, and it asks for
 * one rebuild so the stripped layout is shown. Key presses reach the base handler first and are
 * then looked at one by one.
 */
using Foundation;
using UIKit;
using CommunityToolkit.Mvvm.Messaging;

namespace quaviZo
{
    [Register("AppDelegate")]
    public class AppDelegate : MauiUIApplicationDelegate
    {
        private IUIMenuBuilder builder;
        private string _receivedMessage;
        private bool _menuRebuildRequested;

        /// <summary>
        /// MAUI uses this to build the app. All registration is done inside
        /// MauiProgram.CreateMauiApp.
        /// </summary>
        protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() =>
            MauiProgram.CreateMauiApp();

        public override bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
        {
            // Runs before base.FinishedLaunching, so the flags are already written when the MAUI
            // launch starts.
            DisableSystemDefaults();

            // Registers this delegate on the default messenger for every string message. The
            // handler keeps only the latest message, so each new one overwrites the one before.
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) =>
            {
                // Store the value of the received message
                _receivedMessage = m;
            });

            return base.FinishedLaunching(application, launchOptions);
        }

        private void DisableSystemDefaults()
        {
           
            // Each key is written as given to the app's standard defaults. All of them are set
            // true except NSShowInputMenu, which is set false.
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledDictationMenuItem");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledCharacterPaletteMenuItem");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledAutomaticTextCompletion");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledTextInputMenuItem");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledSpellCheckMenuItem");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledGrammarCheckMenuItem");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledSmartQuotes");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledSmartDashes");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledSmartLinks");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledSmartInsert");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledAutoCorrection");
            NSUserDefaults.StandardUserDefaults.SetBool(false, "NSShowInputMenu");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledAutoCapitalization");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledTextReplacement");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSShowAutofillMenu");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledContacts");
            NSUserDefaults.StandardUserDefaults.SetBool(true, "NSDisabledPasswords");
        }

        /// <summary>
        /// The system calls this when it builds the menu bar, and calls it again after each
        /// SetNeedsRebuild.
        /// </summary>
        public override void BuildMenu(IUIMenuBuilder builder)
        {
            try 
            { 
                // The base runs first, so the menus it adds already exist when the removals below
                // look for them.
                base.BuildMenu(builder);
                // Takes out 21 standard menus by identifier, one call each, in this order.
                builder.RemoveMenu(UIMenuIdentifier.Format.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Close.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.UndoRedo.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.StandardEdit.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Find.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.SpellingPanel.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Speech.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Spelling.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.SpellingOptions.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Substitutions.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Transformations.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Toolbar.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.WritingDirection.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Learn.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.File.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Edit.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.View.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Lookup.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.BringAllToFront.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Help.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.MinimizeAndZoom.GetConstant());
                // Asks the system, once, to build the menu bar again so the removals take effect.
                if (!_menuRebuildRequested)
                {
                    // The flag is set before asking for a rebuild. The rebuild calls BuildMenu
                    // again, and without the flag each pass would ask for yet another rebuild.
                    _menuRebuildRequested = true;
                    builder.System.SetNeedsRebuild();
                }
            } catch (Exception ex)
            {
                // An exception from the base call or any removal is only logged, and the removals
                // after the failing one are skipped for that pass.
                System.Console.WriteLine("Error at BuildMenu " + ex.Message);
            }
        }

        public override void PressesBegan(NSSet<UIPress> presses, UIPressesEvent evt)
        {
            // The base handler sees the presses before the loop, so default handling is unchanged.
            base.PressesBegan(presses, evt);
            foreach (var item in presses)
            {


                // Only UIPress items get through, and their Type is matched by its numeric string
                // form.
                if (item is UIPress uiPress)
                {
                    switch (uiPress.Type.ToString())
                    {
                        case "2082":
                            break;
                        case "2080":
                            break;
                        case "2081":
                            break;
                        case "2079":
                            break;
                    }
                }
            }
        }
    }
}
