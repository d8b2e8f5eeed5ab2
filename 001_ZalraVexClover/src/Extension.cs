using ZalraVex.Interface;
using com.clover.remotepay.sdk;
using com.clover.remotepay.transport;
using Messaging;
using Messaging.Messages;
using System;

namespace ZalraVex.Clover
{
    public static class Extension
    {
        public static bool IsTheSignatureAppInstalled(this CustomActivityResponse response, IEasyIntegrator easyIntegrator)
        {
            // Any reason other than the remote-pay transition cancel message, including an empty
            // one, counts as the app being present. Only that exact text, compared
            // case-insensitively, is treated as a missing signature app.
            if (string.IsNullOrWhiteSpace(response.Reason) || (false == string.Equals(response.Reason, "Custom activity cancelled by transition to remote-pay activity", StringComparison.CurrentCultureIgnoreCase)))
            {
                return true;
            }
            //discard the sale
            MessageBus.Send(new ShowAlertMessage
            {
                Message = $"Unable to get a response from signature capture app.{(global::System.Environment.NewLine)}Please make sure the signature capture app is installed, and if the problem persists, contact Technical Support."
            });
            // The alert goes out before the cancel, so staff see why the sale was dropped.
            MessageBus.Send(new CancelTransaction());
            easyIntegrator.Log.log($"Response payload is null when calling the signature capture app. Reason: {(string.IsNullOrWhiteSpace(response.Reason) ? "No reason returned." : (response.Reason ?? ""))}", Verbosity.Minimal);
            // False tells the caller the sale has already been cancelled here, so it must not
            // continue the signature flow.
            return false;
        }

        //code to detect if the device returned from the signature app by clicking cancel. We do not want to cancel the sale, but return back to idle
        public static bool WasCancelClickedInTheSignatureApp(this CustomActivityResponse response)
        {
            // An empty payload cannot be parsed, so it is treated as no cancel and the flow
            // carries on.
            if (string.IsNullOrWhiteSpace(response.Payload))
            {
                return false;
            }

            var sr = response.Payload.ParsePayloadStringToSignatureResponseObject();
            //if the cancel text, Clear text, Back/Close text is not clicked, then exit, the process should go on
            if (string.IsNullOrWhiteSpace(sr.message) || !(sr.message?.IndexOf("cancelled", StringComparison.CurrentCultureIgnoreCase) >= 0))
            {
                return false;
            }

            // Sends SignatureCaptured even on cancel so the waiting flow ends and returns to idle
            // instead of cancelling the sale.
            MessageBus.Send(new SignatureCaptured());

            return true;
        }

        /// <summary>
        /// Assumes the payload is JSON whose property names match SignatureResponse.
        /// </summary>
        public static SignatureResponse ParsePayloadStringToSignatureResponseObject(this string payload)
        {
            return JsonUtils.Deserialize<SignatureResponse>(payload);
        }
    }

    public enum CloverTipMode
    {
        TIP_PROVIDED,
        ON_TERMINAL,
        ADJUST_AFTER_SALE,
        NO_TIP
    }
}
