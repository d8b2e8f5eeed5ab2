/*
 * Displays a signature once a SignatureCaptured message arrives. The handler stores the signature
 * in the integrator results, marks the result successful for devices that do not display
 * signatures, and then renders non-empty signature text as a transparent PNG bitmap. The view
 * binds to SignatureImage, and Close simply closes the screen.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using GalaSoft.MvvmLight.Command;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;

namespace RentaLia.ViewModels
{
    public class ShowSignatureViewModel : BritetecScreenViewModel,IShowSignatureViewModel
    {
        private BitmapImage _signatureImage;

        public BitmapImage SignatureImage
        {
            get { return _signatureImage; }
            private set
            {
                if(Equals(_signatureImage, value))
                {
                    return;
                }
                
                _signatureImage = value;
                RaisePropertyChanged(() => SignatureImage);
            }
        }

        public ShowSignatureViewModel(IEasyIntegrator easyIntegrator, TransactionModel transactionModel) : base(easyIntegrator, transactionModel, Dispatcher.CurrentDispatcher)
        {
            MessageBus.Receive<SignatureCaptured>(this, HandleSignatureCaptured);
            
            // The input area is the shared signature view resolved from the container; the view
            // model only supplies the image and Close.
            InputControl = IOC.Kernel.Container.GetInstance<ISignatureView>();
            CloseCommand = new RelayCommand(Close);
            AcceptButtonFocus = true;
            
            // Activation is dispatched, so it runs after construction has returned.
            Dispatch(TryActivateWindow, DispatcherPriority.Normal);
        }

        private void Close()
        {
            TryCloseScreen();
        }

        private void HandleSignatureCaptured(SignatureCaptured signatureInfo)
        {
            var signature = signatureInfo.Signature;

            // Some devices will display the signature so we need to pick up 
            // the signature from the device object
            if (EasyIntegrator.TheDevice != null && EasyIntegrator.TheDevice.DisplaySignature)
            {
                EasyIntegrator.ResultsFields.Signature = signature;
            }
            else
            {
                // When a device exists but does not display signatures, capture alone counts as
                // success; with no device, only the signature is stored.
                if (EasyIntegrator.TheDevice != null && !EasyIntegrator.TheDevice.DisplaySignature  )
                {
                    // PAX software signature capture doesn't display signature
                    // We need to set this based on the capture
                    EasyIntegrator.ResultsFields.ResultStatus = true;
                }

                EasyIntegrator.ResultsFields.Signature = signature;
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
                        // Turns white pixels transparent, and PNG keeps that alpha when WPF
                        // decodes it.
                        bmp.MakeTransparent(System.Drawing.Color.White);
                        bmp.Save(stream, ImageFormat.Png);
                        stream.Position = 0;
                        stream.Seek(0, SeekOrigin.Begin);

                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = stream;
                        // OnLoad decodes during EndInit, so the stream can be disposed afterwards;
                        // Freeze makes the image usable from other threads.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                        SignatureImage = bitmapImage;
                    }
                }
            }
        }
        
    }
}
