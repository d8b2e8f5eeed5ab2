/*
 * Turns signature text into an image on a SignatureModel so a signature view can show it. The
 * constructor renders whatever signature is already in the integrator results, then subscribes so
 * that every later SignatureCaptured message renders again. HandleSignature ignores null or empty
 * text; otherwise it writes the text back to the results and builds a transparent, frozen PNG
 * bitmap. Dispose does nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;

namespace RentaLia.ViewModels
{
    public class SignatureViewModel : ISignatureViewModel, IDisposable
    {
        private readonly IEasyIntegrator _easyIntegrator;

        public SignatureModel SignatureModel { get; set; }

        public SignatureViewModel(IEasyIntegrator easyIntegrator, SignatureModel signatureModel)
        {
            _easyIntegrator = easyIntegrator;
            SignatureModel = signatureModel;
            // Rendering the existing signature first makes a view created after capture show it
            // straight away.
            HandleSignature(easyIntegrator.ResultsFields.Signature);
            MessageBus.Receive<SignatureCaptured>(this, SignatureCaptured);
        }

        private void SignatureCaptured(SignatureCaptured signatureMessage)
        {
            HandleSignature(signatureMessage.Signature);
        }
        
        private void HandleSignature(string signature)
        {
            // Empty input leaves both the results and the current image untouched, so a stale
            // image stays visible.
            if (!string.IsNullOrEmpty(signature))
            {
                _easyIntegrator.ResultsFields.Signature = signature;
                // Create an image for the captured signature
                using (Bitmap bmp = Utilities.GetBitmap(signature, SelectedPINPad.None))
                {
                    // Make the white background transparent
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // White becomes transparent; saving as PNG keeps that alpha for the WPF
                        // decoder.
                        bmp.MakeTransparent(System.Drawing.Color.White);
                        bmp.Save(stream, ImageFormat.Png);
                        stream.Position = 0;
                        stream.Seek(0, SeekOrigin.Begin);

                        System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = stream;
                        // OnLoad reads the whole stream during EndInit, which lets the using block
                        // dispose it; Freeze allows binding from another thread.
                        bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                        SignatureModel.SignatureImage = bitmapImage;
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
