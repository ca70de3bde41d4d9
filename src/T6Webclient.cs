/*
 * Fetches text with WebClient, either blocking in Get or through callbacks in GetAsync. Before
 * each request, it adds MyRemoteCertificateValidationCallback to ServicePointManager's validation
 * callback. That callback is static and process-wide, so it also applies to later HTTPS requests
 * that go through it.
 */
using System.Net;
using System;
using System.Security.Cryptography.X509Certificates;

public class T6Webclient
{
    /// <summary>
    /// Created on first use and then reused by Get.
    /// </summary>
    private static System.Net.Security.RemoteCertificateValidationCallback OrigCallback;

    public static string Get(string Url)
    {
        var OldCallback = ServicePointManager.ServerCertificateValidationCallback;
        if (OrigCallback == null)
        {
            OrigCallback = new System.Net.Security.RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
        }
        ServicePointManager.ServerCertificateValidationCallback += OrigCallback;

        var Client = new WebClient();
        // Blocks the calling thread until the whole response is read, and errors arrive as
        // exceptions from DownloadString.
        return Client.DownloadString(Url);
    }

    private static System.Net.Security.RemoteCertificateValidationCallback OrigCallback2;

    public static void GetAsync(string Url, UnityEngine.Events.UnityAction<string> Success, UnityEngine.Events.UnityAction Failed)
    {
        var OldCallback = ServicePointManager.ServerCertificateValidationCallback;
        if (OrigCallback2 == null)
        {
            OrigCallback2 = new System.Net.Security.RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
        }
        ServicePointManager.ServerCertificateValidationCallback += OrigCallback2;

        Uri Ur = new Uri(Url);
        var Client = new WebClient();
        Client.DownloadStringAsync(Ur);
        // Success gets the response body when no error is reported. Otherwise Failed is called,
        // with no detail about the error.
        Client.DownloadStringCompleted += (sender, e) => {
            if (e.Error == null) {
                Success(e.Result);
            } else {
                Failed();
            }
        };
    }

    public static bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // Rejects at once when the host name does not match or no certificate was sent.
        if ((sslPolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch | System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable)) != System.Net.Security.SslPolicyErrors.None)
        {
            return false;
        }

        // If there are errors in the certificate chain, look at each error to determine the cause.
        if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
        {
            // For any other policy error, each chain status other than RevocationStatusUnknown
            // rebuilds the chain. The rebuild uses online revocation checks across the whole chain
            // and a one-minute fetch timeout, and a failed rebuild rejects the certificate.
            for (int i = 0; i < chain.ChainStatus.Length; i++)
            {
                if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
                {
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                    bool chainIsValid = chain.Build((X509Certificate2)certificate);
                    if (!chainIsValid)
                    {
                        return false;
                    }
                }
            }
        }
        // Reached when there are no policy errors, when every chain status is
        // RevocationStatusUnknown or none exist, or when each rebuild succeeds.
        return true;
    }
}
