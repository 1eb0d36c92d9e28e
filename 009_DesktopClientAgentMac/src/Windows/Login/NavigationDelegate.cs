/*
 * Acts as the WebKit navigation delegate: it decides server-trust challenges and reports
 * navigation outcomes through two events. A challenge is accepted when system trust evaluation
 * returns Unspecified or Proceed, or else when CertificateValidator accepts the server's chain;
 * otherwise it is canceled. Provisional navigation failures raise ErrorOccured with the error
 * text, except for two ignored codes. Finished loads raise NavigationFinished.
 */
using DesktopClient.Shared.Security;
using Foundation;
using Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using WebKit;

namespace DesktopClient.Agent.Mac.Windows.Login
{
    public class NavigationDelegate : WKNavigationDelegate
    {
        /// <summary>
        /// This value is above long.MaxValue, so it is compared only after an unchecked cast to
        /// long.
        /// </summary>
        private const ulong DomainError = 18446744073709550617;
        private const ulong LoadingCanceled = 102;
        private readonly CertificateValidator _certificateValidator;

        public event EventHandler<string> ErrorOccured;

        public event EventHandler NavigationFinished;

        public NavigationDelegate(CertificateValidator certificateValidator)
        {
            _certificateValidator = certificateValidator;
        }

        public override void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            // One credential is built from the server trust and passed to the handler whether the
            // challenge is accepted or canceled. The using block disposes it after the handler
            // returns.
            using (var credential = NSUrlCredential.FromTrust(challenge.ProtectionSpace.ServerSecTrust))
            {
                var trustResult = challenge.ProtectionSpace.ServerSecTrust.GetTrustResult();

                IEnumerable<X509Certificate2> chain;
                // From macOS 12 the chain comes from GetCertificateChain. Older versions read the
                // trust by index from 0 to Count - 1, in the same order.
                if (OperatingSystem.IsMacOSVersionAtLeast(12))
                {
                    chain = challenge.ProtectionSpace.ServerSecTrust.GetCertificateChain().Select(x => x.ToX509Certificate2());
                }
                else
                {
                    var certificateChain = new List<X509Certificate2>();
                    for (int i = 0; i < challenge.ProtectionSpace.ServerSecTrust.Count; i++)
                    {
                        var cert = challenge.ProtectionSpace.ServerSecTrust[i].ToX509Certificate2();
                        certificateChain.Add(cert);
                    }

                    chain = certificateChain;
                }

                // The || short-circuits, so the custom validator runs only when system evaluation
                // did not accept. It receives the first certificate as the one to check plus the
                // whole chain as an array. The lazy Select is enumerated by both First and the
                // spread, so certificates are converted again each time.
                if (trustResult == SecTrustResult.Unspecified ||
                    trustResult == SecTrustResult.Proceed ||
                    _certificateValidator.Validate(chain.First(), [.. chain]))
                {
                    completionHandler(NSUrlSessionAuthChallengeDisposition.UseCredential, credential);
                    return;
                }

                completionHandler(NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge, credential);
            }
        }

        /// <summary>
        /// Failures after navigation has committed raise no event here; only provisional failures
        /// are reported.
        /// </summary>
        public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            base.DidFailNavigation(webView, navigation, error);
        }

        public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            // Either of the two listed codes ends the method silently; every other code raises
            // ErrorOccured with error.ToString().
            if (error.Code != (long)LoadingCanceled)
            {
                if (error.Code != unchecked((long)DomainError))
                {
                    ErrorOccured?.Invoke(this, error.ToString());
                }
            }
        }

        /// <summary>
        /// Raised with no detail, so subscribers cannot tell which navigation finished.
        /// </summary>
        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            NavigationFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
