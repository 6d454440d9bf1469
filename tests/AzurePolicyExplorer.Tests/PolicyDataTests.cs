/*
 * Tests check that the policy data wrappers turn stored blob-container and table access policies
 * into display text: permission labels, an expiry string and a copyable C# constant holding the
 * signature. Each test builds an SDK policy, wraps it, attaches a signature made offline from the
 * parsed account, then checks the wrapper's fields and its ToString output.
 */
using System;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;
using Xunit;

namespace AzurePolicyExplorer.Tests
{
    public class PolicyDataTests
    {
        // The connection string as the windows build it: a made-up account name and base64 key.
        static readonly CloudStorageAccount Account = CloudStorageAccount.Parse(
            "DefaultEndpointsProtocol=https;AccountName=testaccount;AccountKey=" +
            Convert.ToBase64String(new byte[64]));

        /// <summary>
        /// With a zero offset, Expiry.DateTime is the same clock time on any machine, so the
        /// expected expiry text varies only with culture.
        /// </summary>
        static readonly DateTimeOffset Expiry = new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero);

        [Fact]
        public void ContainerPolicyShowsPermissionsExpiryAndCopiedConstant()
        {
            CloudBlobContainer container = Account.CreateCloudBlobClient().GetContainerReference("logs");
            SharedAccessBlobPolicy policy = new SharedAccessBlobPolicy
            {
                SharedAccessExpiryTime = Expiry,
                Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write |
                    SharedAccessBlobPermissions.Delete | SharedAccessBlobPermissions.List
            };

            ContainerPolicyData data = new ContainerPolicyData(policy);
            // Passing null with an identifier makes a signature that points at the stored policy
            // by name, and the SDK signs it locally with the account key.
            data.Signature = container.GetSharedAccessSignature(null, "logsPrimary");
            // Rwdl and the R, W, D, L flags are asserted only after this call, so the test relies
            // on it to fill them.
            data.SetRwdl();
            data.ContainerName = "logs";
            data.Name = "logsPrimary";

            Assert.Equal("Read, Write, Delete, List", data.Rwdl);
            Assert.True(data.R && data.W && data.D && data.L);
            // The expected text uses the same ToString call, so the check holds under whatever
            // culture runs the tests.
            Assert.Equal(Expiry.DateTime.ToString(), data.ExpireyDate);
            Assert.Contains("// Policy Name : logsPrimary", data.ToString());
            // The constant name joins the container name with the permission words, logs plus
            // ReadWriteDeleteList here, and the text ends with two CRLF pairs.
            Assert.EndsWith("public const string logsReadWriteDeleteList = \"" + data.Signature + "\";\r\n\r\n", data.ToString());
        }

        [Fact]
        public void TablePolicyShowsPermissionsExpiryAndCopiedConstant()
        {
            CloudTable table = Account.CreateCloudTableClient().GetTableReference("orders");
            SharedAccessTablePolicy policy = new SharedAccessTablePolicy
            {
                SharedAccessExpiryTime = Expiry,
                Permissions = SharedAccessTablePermissions.Query | SharedAccessTablePermissions.Add |
                    SharedAccessTablePermissions.Update | SharedAccessTablePermissions.Delete
            };

            TablePolicyData data = new TablePolicyData(policy);
            data.Signature = table.GetSharedAccessSignature(null, "ordersPrimary");
            data.SetRaud();
            data.TableName = "orders";
            data.PolicyName = "ordersPrimary";

            Assert.Equal("Read, Write, Update, Delete", data.Raud);
            Assert.True(data.R && data.A && data.U && data.D);
            Assert.Equal(Expiry.DateTime.ToString(), data.ExpireyDate);
            Assert.Contains("// Policy Name : ordersPrimary", data.ToString());
            // The constant name follows the Raud label text, orders plus ReadWriteUpdateDelete.
            Assert.EndsWith("public const string ordersReadWriteUpdateDelete = \"" + data.Signature + "\";\r\n\r\n", data.ToString());
        }

        [Fact]
        public void PoliciesWithoutExpiryShowNoExpiry()
        {
            // Neither policy sets SharedAccessExpiryTime, so both wrappers must leave ExpireyDate
            // null.
            ContainerPolicyData container = new ContainerPolicyData(
                new SharedAccessBlobPolicy { Permissions = SharedAccessBlobPermissions.Read });
            TablePolicyData table = new TablePolicyData(
                new SharedAccessTablePolicy { Permissions = SharedAccessTablePermissions.Query });

            Assert.Null(container.ExpireyDate);
            Assert.Null(table.ExpireyDate);
        }
    }
}
