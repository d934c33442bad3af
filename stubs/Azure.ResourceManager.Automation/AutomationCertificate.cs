// Stand-in for Azure.ResourceManager.Automation's AutomationCertificateCollection and
// AutomationCertificateResource: an account's certificates: created from a base64 certificate, listed,
// patched and deleted, kept in memory by the in-process service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationCertificateCollection : ArmCollection
    {
        protected AutomationCertificateCollection() { }

        internal AutomationCertificateCollection(ArmClient client, ResourceIdentifier accountId) : base(client, accountId) { }

        private AccountState Account => AutomationService.Account(Id);

        public virtual Task<Response<AutomationCertificateResource>> GetAsync(string name, CancellationToken cancellationToken = default)
            => Reply.OkAsync(new AutomationCertificateResource(Client, Account.Find(Account.Certificates, "certificate", name)));

        public virtual AsyncPageable<AutomationCertificateResource> GetAllAsync(CancellationToken cancellationToken = default)
            => Reply.Pages(() => Account.All(Account.Certificates).Select(x => new AutomationCertificateResource(Client, x)));

        /// <summary>
        /// This stub ignores waitUntil and cancellationToken, which the library honors, and
        /// finishes the write before returning.
        /// </summary>
        public virtual Task<ArmOperation<AutomationCertificateResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string name, AutomationCertificateCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var now = AutomationService.Now;
            var data = account.Put(account.Certificates, name,
                () => new AutomationCertificateData(account.Child("certificates", name)) { CreatedOn = now },
                d =>
                {
                    var c = content;
                    d.Description = c.Description;
                    d.IsExportable = c.IsExportable;
                    d.ThumbprintString = c.ThumbprintString;
                    d.ExpireOn = CertificateExpiry(c.Base64Value);
                    d.LastModifiedOn = now;
                });
            return Task.FromResult(Reply.Done(new AutomationCertificateResource(Client, data)));
        }

        /// <summary>The certificate's end date when the value is a certificate, otherwise none.</summary>
        private static DateTimeOffset? CertificateExpiry(string base64Value)
        {
            try
            {
                using (var certificate = new X509Certificate2(Convert.FromBase64String(base64Value)))
                {
                    return new DateTimeOffset(certificate.NotAfter.ToUniversalTime(), TimeSpan.Zero);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class AutomationCertificateResource : ArmResource
    {
        private readonly AutomationCertificateData _data;

        protected AutomationCertificateResource() { }

        internal AutomationCertificateResource(ArmClient client, AutomationCertificateData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data != null;

        /// <summary>
        /// Null when made without data in this stub; the library's Data throws
        /// InvalidOperationException instead.
        /// </summary>
        public virtual AutomationCertificateData Data => _data;

        private AccountState Account => AutomationService.Account(Id.Parent);

        /// <summary>
        /// waitUntil and cancellationToken are ignored here too.
        /// </summary>
        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            Account.Remove(Account.Certificates, "certificate", Id.Name);
            return Task.FromResult(Reply.Done());
        }

        public virtual Task<Response<AutomationCertificateResource>> UpdateAsync(AutomationCertificatePatch patch, CancellationToken cancellationToken = default)
        {
            var account = Account;
            var data = account.Patch(account.Certificates, "certificate", Id.Name, d =>
            {
                d.Description = patch.Description ?? d.Description;
                d.LastModifiedOn = AutomationService.Now;
            });
            return Reply.OkAsync(new AutomationCertificateResource(Client, data));
        }
    }
}
