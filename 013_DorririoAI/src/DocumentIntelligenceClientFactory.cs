/*
 * Reads the endpoint and API key from ClientAppConfiguration and builds a key-authenticated
 * DocumentAnalysisClient. A missing or blank setting makes TryCreate return false instead of
 * throwing. userMessage is left null on every path.
 */
using System;
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using Cards.Services;

namespace Dorririo.AI;

/// <summary>
/// Builds <see cref="DocumentAnalysisClient"/> from <see cref="ClientAppConfiguration"/>.
/// </summary>
public static class DocumentIntelligenceClientFactory
{
    private const string EndpointKey = "document-intelligence-endpoint";
    private const string ApiKeyKey = "document-intelligence-apikey";

    public static bool IsConfigured =>
        !string.IsNullOrWhiteSpace(ClientAppConfiguration.Get(EndpointKey))
        && !string.IsNullOrWhiteSpace(ClientAppConfiguration.Get(ApiKeyKey));

    public static bool TryCreate(out DocumentAnalysisClient? client, out string? userMessage)
    {
        client = null;
        userMessage = null;
        if (!IsConfigured)
            return false;

        string endpoint = ClientAppConfiguration.Get(EndpointKey)!;
        string apiKey = ClientAppConfiguration.Get(ApiKeyKey)!;

        // TrimEnd removes every trailing slash before one is added back, so "host" and "host//"
        // both end in exactly one slash. An endpoint that is not an absolute URI makes the Uri
        // constructor throw.
        Uri normalized = new(endpoint.TrimEnd('/') + "/");
        client = new DocumentAnalysisClient(normalized, new AzureKeyCredential(apiKey));
        return true;
    }
}
