/*
 * Adds and removes GroupSync registrations and raises DocumentUpdated or DocumentDeleted with a
 * JsonDocument; RemoveGroupRegistration returns a bool.
 */
using System;
using Microsoft.AspNetCore.SignalR.Client;
using Calteto.Repository;
using Cards.Documents;
using System.Text.Json;
using System.Threading.Tasks;

namespace Cards.Services
{
    public interface ISyncService
    {
        Task Initializing { get; }

        Task<bool> RemoveGroupRegistration(GroupSync ur);
        Task RegisterUpdatesFor(GroupSync gs);

        event Action<JsonDocument> DocumentUpdated;
        event Action<JsonDocument> DocumentDeleted;
    }
}
