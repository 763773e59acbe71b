/*
 * Declares synchronous queue calls: sending a string with an optional visibility timeout and time
 * to live, receiving messages, and deleting a received message.
 */
using System;
using System.Collections.Generic;
using Azure.Storage.Queues.Models;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues
{
    public interface IQueueService
    {
        void Send(string messageStr, string queueName, TimeSpan? visibilityTimeout = null, TimeSpan? ttl = null);
        IEnumerable<QueueMessage> Receive(string queueName);
        void Delete(string queueName, QueueMessage msg);
    }
}
