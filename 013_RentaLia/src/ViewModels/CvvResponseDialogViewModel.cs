/*
 * Backs a dialog that shows address-verification (AVS) and card-security-code (CVV) results, each
 * as a code plus a message, and asks whether to save the card. The constructor fills the four
 * values from the integrator's result fields and sets up Cancel and Save buttons. Callers may
 * overwrite the values and call SetDialogType to switch to a single Ok button. Either button
 * records DialogResult and closes the screen, so the caller reads DialogResult after the dialog
 * returns.
 */
using System.Diagnostics;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.ViewModels.Abstract;
using GalaSoft.MvvmLight.CommandWpf;


namespace RentaLia.ViewModels
{
    public class CvvResponseDialogViewModel : BritetecDialogViewModel, ICvvResponseDialogViewModel
    {
        /// <summary>
        /// Backing fields are hidden from the debugger display; the public properties below expose
        /// them.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private string avsResponseCode;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private string avsResponseMessage;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private string cvvResponseCode;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private string cvvResponseMessage;

        public CvvResponseDialogViewModel( IEasyIntegrator easyIntegrator )
            : base(System.Windows.Threading.Dispatcher.CurrentDispatcher, easyIntegrator)
        {
            // Question mode is the starting mode, and its buttons are what the dialog shows unless
            // SetDialogType is called again.
            SetDialogType( DialogType.ContextualQuestion );
            Title = "AVS/CVV Validation Results";
            Icon = InfoIconPath;
            ContentControl = new CvvResponseControl();
            // Values are copied once here, so later changes to ResultsFields are not picked up
            // unless the properties are set again.
            var results = easyIntegrator.ResultsFields;
            AvsResponseCode    = results.AVSResponseCode;
            AvsResponseMessage = results.AVSResponseText;
            CvvResponseCode    = results.CVVResponseCode;
            CvvResponseMessage = results.CVVResponseText;

            // Activation is queued at Loaded priority, so it runs after the window has loaded
            // rather than during construction.
            Dispatch( TryActivateWindow, System.Windows.Threading.DispatcherPriority.Loaded );
        }

        /// <summary>
        /// Bound to the Ok or Save button; true is the value the caller reads as acceptance.
        /// </summary>
        private void Accept()
        {
            DialogResult = true;
            TryCloseScreen();
        }

        private void Cancel()
        {
            DialogResult = false;
            TryCloseScreen();
        }

        public string AvsResponseCode
        {
            get => avsResponseCode;
            set
            {
                // Ordinal comparison skips the notification when the text is unchanged, and null
                // equals null, so bindings are not refreshed for identical values.
                if ( string.Equals( avsResponseCode, value, System.StringComparison.Ordinal ) ) return;
                avsResponseCode = value;
                RaisePropertyChanged( () => AvsResponseCode );
            }
        }

        public string AvsResponseMessage
        {
            get => avsResponseMessage;
            set
            {
                if ( string.Equals( avsResponseMessage, value, System.StringComparison.Ordinal ) ) return;
                avsResponseMessage = value;
                RaisePropertyChanged( () => AvsResponseMessage );
            }
        }

        public string CvvResponseCode
        {
            get => cvvResponseCode;
            set
            {
                if ( string.Equals( cvvResponseCode, value, System.StringComparison.Ordinal ) ) return;
                cvvResponseCode = value;
                RaisePropertyChanged( () => CvvResponseCode );
            }
        }

        public string CvvResponseMessage
        {
            get => cvvResponseMessage;
            set
            {
                if ( string.Equals( cvvResponseMessage, value, System.StringComparison.Ordinal ) ) return;
                cvvResponseMessage = value;
                RaisePropertyChanged( () => CvvResponseMessage );
            }
        }

        /// <summary>
        /// Rebuilds both buttons and the option text for the requested mode, replacing any commands
        /// set before; any enum value other than the two handled throws.
        /// </summary>
        public void SetDialogType( DialogType type )
        {
            switch ( type )
            {
                case DialogType.Info:
                {
                    ProgressButtonLabel   = "Ok";
                    ProgressButtonCommand = new RelayCommand( Accept );
                    // Info mode has no second button: its command is cleared and its label
                    // blanked.
                    RegressButtonCommand  = null;
                    RegressButtonLabel    = "";
                    DialogOptionInfo      = null;
                    break;
                }
                case DialogType.ContextualQuestion:
                {
                    RegressButtonLabel    = "Cancel";
                    RegressButtonCommand  = new RelayCommand( Cancel );
                    ProgressButtonLabel   = "Save";
                    ProgressButtonCommand = new RelayCommand( Accept );
                    DialogOptionInfo      = "Save Credit Card?";
                    break;
                }
                default:
                    throw new MildException( "Invalid Dialog Type." );
            }
        }
    }
}
