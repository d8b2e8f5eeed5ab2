/*
 * Runs a two-step signature screen. In the first step it asks the payment device for a signature
 * on a background thread. In the second step, once a SignatureCaptured message arrives, it renders
 * the signature as a transparent PNG and offers Accept, Redo and Cancel. ChangeStep dispatches
 * each step's setup onto the dispatcher, and the constructor subscribes bus handlers that toggle
 * Cancel, cancel on request, clear a rejected signature and close on shutdown. For a Clover device
 * with a verify-signature request, a separate setup overload hands that request back to the device
 * on accept or reject.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using RentaLia.Views;
using GalaSoft.MvvmLight.Command;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;

namespace RentaLia.ViewModels
{
    public class GetSignatureViewModel : BritetecScreenViewModel, IGetSignatureViewModel
    {
        /// <summary>
        /// Checked by ChangeStep and HandleSignatureCaptured to skip setting up a step that is
        /// already current; it starts at Step.Initializing, the enum's first member.
        /// </summary>
        private Step _currentStep;
        /// <summary>
        /// Name of the configured pinpad, read once in the constructor; Cancel checks it for "MT30"
        /// to decide whether to pause around the software cancel.
        /// </summary>
        private string _selectedPinpad;
        /// <summary>
        /// Set when a captured signature fails validation or a RedoSignature message arrives; the
        /// next show-signature setup consumes it by hiding Accept and focusing Redo, then resets it
        /// to false.
        /// </summary>
        private bool _shouldRedoSignature = false;
        /// <summary>
        /// Static, so it is shared by every instance; it holds the thread running RequestSignature
        /// so a new request can abort the previous one.
        /// </summary>
        static Thread thread;

        private BitmapImage _signatureImage;

        public BitmapImage SignatureImage
        {
            get { return _signatureImage; }
            private set
            {
                // Skips the change notification when the same image reference is assigned again.
                if (Equals(_signatureImage, value))
                {
                    return;
                }

                _signatureImage = value;
                RaisePropertyChanged(() => SignatureImage);
            }
        }

        /// <summary>
        /// Reads the selected pinpad from DocParams under Devices/Pinpads/SelectedDevice, queues
        /// the GetSignature step and subscribes to the bus messages that drive the screen.
        /// </summary>
        public GetSignatureViewModel(IEasyIntegrator easyIntegrator, TransactionModel transactionModel) : base(
            easyIntegrator, transactionModel, Dispatcher.CurrentDispatcher)
        {
            CancelText = "CANCEL";
            RedoText = "REDO";
            var devparm = StaticMethods.GetElement(EasyIntegrator.DocParams.DocumentElement, "Devices");
            var pinParm = StaticMethods.GetElement(devparm, "Pinpads");
            _selectedPinpad = StaticMethods.GetField(pinParm, "SelectedDevice");
            // The setup is dispatched rather than run inline, so it executes on the dispatcher
            // after this constructor has finished.
            ChangeStep(Step.GetSignature);
            MessageBus.Receive<SignatureCaptured>(this, HandleSignatureCaptured);
            // DisplayCancel and HideCancel toggle the Cancel button by creating or removing its
            // command.
            MessageBus.Receive<DisplayCancel>(this, _ => CancelCommand = new RelayCommand(Cancel));
            MessageBus.Receive<HideCancel>(this, _ => CancelCommand = null);
            MessageBus.Receive<CancelTransaction>(this, _ => Cancel());
            MessageBus.Receive<SignatureAcceptance>(this, HandleSignatureAcceptance);
            MessageBus.Receive<Shutdown>(this, HandleShutdown);
            // Only sets the flag; the Redo-focused layout takes effect the next time the
            // parameterless SetupShowSignature runs.
            MessageBus.Receive<RedoSignature>(this, _ => {
                _shouldRedoSignature = true;
            });
            // Makes Cancel usable at once, before the dispatched SetupGetSignature has run.
            CancelCommand = new RelayCommand(Cancel);
            TryActivateWindow();
        }

        private void ChangeStep(Step step)
        {
            // A request for the current step does nothing; Initializing has no case below, so it
            // never triggers any setup.
            if (step == _currentStep)
            {
                return;
            }

            switch (step)
            {
                case Step.GetSignature:
                    Dispatch(SetupGetSignature, DispatcherPriority.Normal);
                    break;

                case Step.ShowSignature:
                    // The lambda calls the parameterless overload, which is the non-Clover show
                    // path.
                    Dispatch(() => SetupShowSignature(), DispatcherPriority.Normal);
                    break;
            }
        }

        private void SetupGetSignature()
        {
            // Resets the screen to capture mode: Redo and Accept are removed and Accept is hidden
            // until a signature is shown.
            InputControl = IOC.Kernel.Container.GetInstance<ISignatureView>();
            CancelCommand = new RelayCommand(Cancel);
            RedoCommand = null;
            AcceptCommand = null;
            AcceptButtonVisibilityFlag = false;
            
            SignatureControl signatureControl = InputControl as SignatureControl;

            // Clears any image from an earlier attempt, so a redo starts on an empty pad; the
            // as-cast yields null for other view types, which skips this.
            if (signatureControl != null && signatureControl.ViewModel.SignatureModel.SignatureImage != null)
            {
                signatureControl.ViewModel.SignatureModel.SignatureImage = null;
            }

            if (thread != null)
            {
                // Aborting the previous request thread keeps this class from having two
                // RequestSignature calls in flight at once.
                thread.Abort();
                thread = null;
            }
            // The device call runs off the dispatcher so the screen stays responsive; IsBackground
            // lets the process exit without waiting for it.
            thread = new Thread(() =>
            {
                EasyIntegrator.TheDevice.RequestSignature();                
            })
            {
                IsBackground = true
            };
            thread.Start();
            TryActivateWindow();
        }

        private void SetupShowSignature() 
        {
            // Show mode wires Accept and Redo to the parameterless handlers, which close the
            // screen or return to capture.
            AcceptCommand = new RelayCommand(AcceptSignature);
            RedoCommand = new RelayCommand(RedoSignature);

            InputControl = IOC.Kernel.Container.GetInstance<ISignatureView>();
            CancelCommand = new RelayCommand(Cancel);
            // An invalid or redo-flagged signature hides Accept and focuses Redo; otherwise Accept
            // is shown and focused.
            if (_shouldRedoSignature)
            {
                AcceptButtonVisibilityFlag = false;
                AcceptButtonFocus = false;
                RedoButtonFocus = true;
                _shouldRedoSignature = false;
            }
            else 
            {
                AcceptButtonVisibilityFlag = true;
                RedoButtonFocus = false;
                AcceptButtonFocus = true;
            }


            // Show signature to customer
            if (!string.IsNullOrEmpty(EasyIntegrator.ResultsFields.Signature))
            {
                // Create an image for the captured signature
                using (Bitmap bmp = Utilities.GetBitmap(EasyIntegrator.ResultsFields.Signature, SelectedPINPad.None))
                {
                    // Make the white background transparent
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // PNG keeps the alpha channel, so the transparent white survives the round
                        // trip into the WPF image.
                        bmp.MakeTransparent(System.Drawing.Color.White);
                        bmp.Save(stream, ImageFormat.Png);
                        stream.Position = 0;
                        stream.Seek(0, SeekOrigin.Begin);

                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = stream;
                        // OnLoad decodes the image during EndInit, so the stream can be disposed
                        // when the using block ends; Freeze then lets the image cross threads.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                        SignatureImage = bitmapImage;
                    }
                }
            }
            TryActivateWindow();
        }

        /// <summary>
        /// Shows the captured signature for the customer to verify, with Accept and Reject wired
        /// to answer the given verify-signature request.
        /// </summary>
        /// <param name="verifySignatureRequest"></param>
        private void SetupShowSignature(object verifySignatureRequest)
        {
            InputControl = IOC.Kernel.Container.GetInstance<ISignatureView>();
            // In the Clover path the Redo button is relabelled, and both buttons answer the
            // device's verify request instead of driving the step machine.
            RedoText = "REJECT";

            // The closures capture the request object, so the answer goes back to the same request
            // that produced the signature.
            AcceptCommand = new RelayCommand(() => AcceptSignature(verifySignatureRequest));
            RedoCommand = new RelayCommand(()=> RedoSignature(verifySignatureRequest));

            CancelCommand = new RelayCommand(Cancel);
            if (_shouldRedoSignature)
            {
                AcceptButtonVisibilityFlag = false;
                AcceptButtonFocus = false;
                RedoButtonFocus = true;
                _shouldRedoSignature = false;
            }
            else
            {
                AcceptButtonVisibilityFlag = true;
                RedoButtonFocus = false;
                AcceptButtonFocus = true;
            }

            // Show signature to customer
            if (!String.IsNullOrEmpty(EasyIntegrator.ResultsFields.Signature))
            {
                // Create an image for the captured signature
                using (Bitmap bmp = Utilities.GetBitmap(EasyIntegrator.ResultsFields.Signature, SelectedPINPad.None))
                {
                    // Make the white background transparent
                    using (MemoryStream stream = new MemoryStream())
                    {
                        bmp.MakeTransparent(System.Drawing.Color.White);
                        bmp.Save(stream, ImageFormat.Png);
                        stream.Position = 0;
                        stream.Seek(0, SeekOrigin.Begin);

                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = stream;
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                        SignatureImage = bitmapImage;
                    }
                }
            }
            TryActivateWindow();
        }

        private void AcceptSignature()
        {
            // Marks success and broadcasts acceptance before closing the screen.
            TransactionModel.TransactionSuccessful = true;
            MessageBus.Send(new SignatureAcceptance {Accepted = true});
            TryCloseScreen();
        }

        /// <summary>
        /// Clover accept reports success and answers the device's request but leaves closing the
        /// screen to other code.
        /// </summary>
        private void AcceptSignature(object verifySignatureRequest)
        {
            TransactionModel.TransactionSuccessful = true;
            MessageBus.Send(new SignatureAcceptance { Accepted = true });
            ((IClover)EasyIntegrator.TheDevice).AcceptSignature(verifySignatureRequest);
        }

        private void RedoSignature()
        {
            // The rejection broadcast is what HandleSignatureAcceptance reacts to by clearing the
            // stored signature and image; the screen then returns to capture.
            MessageBus.Send(new SignatureAcceptance { Accepted = false });
            ChangeStep(Step.GetSignature);
        }

        /// <summary>
        /// Clover reject only forwards the rejection to the device, with no step change here.
        /// </summary>
        private void RedoSignature(object verifySignatureRequest)
        {
            ((IClover)EasyIntegrator.TheDevice).RejectSignature(verifySignatureRequest);
        }

        private void Cancel()
        {
            // Marks the transaction as failed and broadcasts a rejection before the software
            // cancel is sent.
            TransactionModel.TransactionSuccessful = false;
            MessageBus.Send(new SignatureAcceptance { Accepted = false });
            // The cancel is sent on a background task so the UI thread is not held by the MT30
            // pauses.
            InBackground(() =>
            {
                // Send cancel message only; transaction thread we need to wait for a never returning call 
                bool isMt30 = (_selectedPinpad.ToUpper().Contains("MT30")) ? true : false;
                if (isMt30)
                    Thread.Sleep(500);
                MessageBus.Send(new SoftwareCancel());
                if (isMt30)
                    Thread.Sleep(1000);
            });
            // Report a customer cancellation unless the transaction has already been successfully approved
            if (string.IsNullOrWhiteSpace(EasyIntegrator.ResultsFields.ApprovalNumberResult))
            {
                // Only overwrites the result when no approval number is present, so an approved
                // transaction keeps its approved status.
                EasyIntegrator.ResultsFields.ResultStatus = false;
                EasyIntegrator.ResultsFields.ResultMessage = Strings.Cancelled;
            }
            TryCloseScreen();
        }

        private void HandleSignatureAcceptance(SignatureAcceptance acceptance)
        {
            // Only a rejection acts: it clears both the stored signature text and the displayed
            // image, while an acceptance changes nothing.
            if (!acceptance.Accepted)
            {
                EasyIntegrator.ResultsFields.Signature = String.Empty;
                SignatureImage = null;
            }
        }

        private void HandleShutdown(Shutdown shutdownInfo)
        {
            // Broadcasts the same CancelTransaction message this view model maps to Cancel in its
            // constructor, then closes the screen.
            MessageBus.Send(new CancelTransaction());
            TryCloseScreen();
        }

        private void HandleSignatureCaptured(SignatureCaptured signatureInfo)
        {
            var signature = signatureInfo.Signature;
            // On devices that display signatures, the signature is stored and checked, and the
            // screen moves to show mode for confirmation.
            if (EasyIntegrator.TheDevice != null && EasyIntegrator.TheDevice.DisplaySignature)
            {
                EasyIntegrator.ResultsFields.Signature = signature;
                // A signature that fails IsValidSignature sets the redo flag, so show mode opens
                // with Accept hidden.
                _shouldRedoSignature = !StaticMethods.IsValidSignature(EasyIntegrator.ResultsFields.Signature);
                // A Clover device with a verify request gets the request-answering overload,
                // skipped if show mode is already current; every other case uses the plain
                // ShowSignature step.
                if (EasyIntegrator.TheDevice.DeviceName.Equals("Clover") && signatureInfo.VerifySignatureRequest != null)
                {
                    if (_currentStep != Step.ShowSignature)
                    {
                        Dispatch(() => SetupShowSignature(signatureInfo.VerifySignatureRequest), DispatcherPriority.Normal);
                    }
                }
                else
                {
                    ChangeStep(Step.ShowSignature);
                }
            }
            else
            {
                // Devices that do not display the signature are treated as finished: the result is
                // marked successful only when a device exists, the signature is stored and the
                // screen closes.
                if (EasyIntegrator.TheDevice != null
                    && !EasyIntegrator.TheDevice.DisplaySignature)
                {
                    // PAX software signature capture doesn't display signature
                    // We need to set this based on the capture
                    EasyIntegrator.ResultsFields.ResultStatus = true;
                }
                EasyIntegrator.ResultsFields.Signature = signature;
                TryCloseScreen();
            }
        }

        /// <summary>
        /// Steps of this screen; only GetSignature and ShowSignature have setup code in ChangeStep.
        /// </summary>
        private enum Step
        {
            Initializing,
            GetSignature,
            ShowSignature
        }
    }
}
