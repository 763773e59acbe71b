/*
 * Sends, receives and deletes Azure Storage queue messages, keeping one queue client per queue
 * name in a concurrent bag shared by all calls. The first use of a name creates its client and
 * creates the queue if it is missing; later uses reuse the cached client. Message text is
 * Base64-encoded from UTF-8 before it is sent.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues
{
    public class QueueService: IQueueService
    {
        private readonly string _connectionString;
        /// <summary>
        /// Cache of clients looked up by queue name; clients are only ever added, never removed.
        /// </summary>
        private readonly ConcurrentBag<QueueClient> _queueClients;

        public QueueService(IConfiguration configuration, string connectionStringConfig = "Storage:Default")
        {
            _connectionString = configuration[connectionStringConfig];
            _queueClients = new ConcurrentBag<QueueClient>();
        }
        public void Send(string messageStr, string queueName, TimeSpan? visibilityTimeout = null, TimeSpan? ttl = null)
        {
            QueueClient queueClient;
            // The first lookup of a queue name costs a create-if-missing request; later calls skip
            // it.
            if (_queueClients.Any(x => x.Name == queueName))
            {
                queueClient = _queueClients.FirstOrDefault(x => x.Name == queueName);
            }
            else
            {
                queueClient = new QueueClient(_connectionString, queueName);
                queueClient.CreateIfNotExists();
                _queueClients.Add(queueClient);
            }

            // A ttl passed alone is sent with no visibility delay.
            if (visibilityTimeout == null && ttl == null)
            {
                queueClient.SendMessage(EncodeToBase64(messageStr));
            }
            else if (visibilityTimeout != null && ttl == null)
            {
                queueClient.SendMessage(EncodeToBase64(messageStr), visibilityTimeout.Value);
            }
            else
            {
                // Reached whenever ttl is given; for example ttl of one hour with no
                // visibilityTimeout sends with TimeSpan.Zero visibility and a one-hour lifetime.
                queueClient.SendMessage(EncodeToBase64(messageStr), visibilityTimeout ?? TimeSpan.Zero, ttl.Value);
            }
        }

        /// <summary>
        /// UTF-8 is used unless an encoding is given; for example "hi" becomes "aGk=".
        /// </summary>
        private static string EncodeToBase64(string toEncode, Encoding encoding = null)
        {
            if (encoding != null)
            {
                return Convert.ToBase64String(encoding.GetBytes(toEncode));
            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode));
        }

        public IEnumerable<QueueMessage> Receive(string queueName)
        {
            QueueClient queueClient;
            if (_queueClients.Any(x => x.Name == queueName))
            {
                queueClient = _queueClients.FirstOrDefault(x => x.Name == queueName);
            }
            else
            {
                queueClient = new QueueClient(_connectionString, queueName);
                queueClient.CreateIfNotExists();
                _queueClients.Add(queueClient);
            }

            // Uses the service defaults for message count and visibility timeout; bodies are
            // returned as stored, still Base64-encoded, and the messages stay in the queue until
            // passed to Delete.
            return queueClient.ReceiveMessages().Value;
        }

        public void Delete(string queueName, QueueMessage msg)
        {
            QueueClient queueClient;
            if (_queueClients.Any(x => x.Name == queueName))
            {
                queueClient = _queueClients.FirstOrDefault(x => x.Name == queueName);
            }
            else
            {
                queueClient = new QueueClient(_connectionString, queueName);
                queueClient.CreateIfNotExists();
                _queueClients.Add(queueClient);
            }

            // The message's MessageId and PopReceipt from Receive identify which received copy to
            // remove.
            queueClient.DeleteMessage(msg.MessageId, msg.PopReceipt);
        }
    }
}
