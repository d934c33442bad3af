/*
 * Chooses the serializer that reads or writes a runbook, based on the file extension for disk and
 * blob content, or on the runbook type for automation assets. File text goes through IFileService.
 * Every Azure graph serializer is built fresh, with stroke colors from the user options and the
 * caller's force flag. Asset deserialization parses the content, then overwrites name,
 * description, type and logging flags with the asset's values. The async file methods run the
 * synchronous ones on the thread pool.
 */
namespace Evmeto.RunbookStudio.Serialization;

using System;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Services;

public sealed class RunbookSerializer : IRunbookSerializer
{
    private readonly IDiscoveryService _discoveryService;
    private readonly IFileService _fileService;
    private readonly IUserOptions _userOptions;

    public RunbookSerializer(IDiscoveryService discoveryService, IFileService fileService, IUserOptions userOptions)
    {
        _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
        _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
        _userOptions = Ensure.Any.IsNotNull(userOptions, nameof(userOptions));
    }

    public async Task<IRunbook> DeserializeDraftRunbookAsync(RunbookAsset runbookAsset)
    {
        Ensure.Any.IsNotNull(runbookAsset, nameof(runbookAsset));

        // A draft without content is treated as empty text rather than rejected, unlike published
        // content below.
        var contents = runbookAsset.Draft.Content.Value ?? string.Empty;

        return await DeserializeRunbookAssetAsync(runbookAsset, contents);
    }

    public IRunbook DeserializeFromBlob(string content, string filePath)
    {
        Ensure.String.IsNotNull(content, nameof(content));
        Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

        var serializer = GetSerialzerFromPath(filePath);
        return serializer.Deserialize(content);
    }

    public async Task<IRunbook> DeserializeFromBlobAsync(string content, string filePath)
    {
        Ensure.String.IsNotNull(content, nameof(content));
        Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

        var serializer = GetSerialzerFromPath(filePath);
        return await serializer.DeserializeAsync(content);
    }

    public IRunbook DeserializeFromFile(string filePath)
    {
        var content = _fileService.ReadAllText(filePath);

        // Only a conflict marker at the very start of the file is detected. The check runs before
        // parsing, so the user gets a clear message instead of a parse error.
        if (content.StartsWith("<<<<<<< HEAD", StringComparison.Ordinal))
        {
            throw new InvalidRunbookException("The file contains merge conflicts that must be resolved before you can open the runbook.");
        }

        var serializer = GetSerialzerFromPath(filePath);
        return serializer.Deserialize(content);
    }

    public async Task<IRunbook> DeserializeFromFileAsync(string filePath)
    {
        return await Task.Run(() => DeserializeFromFile(filePath));
    }

    public async Task<IRunbook> DeserializePublishedRunbookAsync(RunbookAsset runbookAsset)
    {
        Ensure.Any.IsNotNull(runbookAsset, nameof(runbookAsset));

        var contents = runbookAsset.Content.Value;

        // Null or empty published content is rejected because there is nothing to parse.
        if (contents.IsNullOrEmpty())
        {
            throw new InvalidRunbookException("The runbook asset does not contain any published content.");
        }

        return await DeserializeRunbookAssetAsync(runbookAsset, contents);
    }

    public async Task<IRunbook> DeserializeRunbookAssetAsync(RunbookAsset runbookAsset, string content)
    {
        Ensure.Any.IsNotNull(runbookAsset, nameof(runbookAsset));

        // Scripted runbook types keep the raw text as the script; other types are parsed as a
        // graph runbook.
        var runbook = await DeserializeAzureRunbookAsync(runbookAsset.RunbookType, content);

        // The asset's metadata wins over whatever the parsed content carried.
        runbook.Name = runbookAsset.Name;
        runbook.Description = runbookAsset.Description;
        runbook.RunbookType = runbookAsset.RunbookType;
        runbook.LogActivityTrace = runbookAsset.LogActivityTrace;
        runbook.LogProgress = runbookAsset.LogProgress;
        runbook.LogVerbose = runbookAsset.LogVerbose;
        runbook.RunbookType = runbookAsset.RunbookType;

        return runbook;
    }

    public string Serialize(IRunbook runbook, bool force = false)
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));

        // Serialize always uses the Azure graph format, whatever the runbook type. SerializeToFile
        // instead picks the format from the extension.
        var serializer = CreateAzureRunbookSerializer(force);
        return serializer.Serialize(runbook);
    }

    public async Task<string> SerializeAsync(IRunbook runbook, bool force = false)
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));

        var serializer = CreateAzureRunbookSerializer(force);
        return await serializer.SerializeAsync(runbook);
    }

    public void SerializeToFile(IRunbook runbook, string filePath, bool force = false)
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));
        Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

        var serializer = GetSerialzerFromPath(filePath, force);
        var serializedRunbook = serializer.Serialize(runbook);

        _fileService.WriteAllText(filePath, serializedRunbook);
    }

    public async Task SerializeToFileAsync(IRunbook runbook, string filePath, bool force = false)
    {
        await Task.Run(() => SerializeToFile(runbook, filePath, force));
    }

    private AzureRunbookSerializer CreateAzureRunbookSerializer(bool force = false)
    {
        // Force is only set when a caller passes it; deserialization paths use the default of
        // false.
        var options = new AzureSerializerOptions
        {
            ActivityStrokeColor = _userOptions.ActivityStrokeColor,
            LinkStrokeColor = _userOptions.LinkStrokeColor,
            Force = force
        };

        return new AzureRunbookSerializer(_discoveryService, options);
    }

    private async Task<IRunbook> DeserializeAzureRunbookAsync(RunbookType runbookType, string content)
    {
        if (runbookType.IsScripted())
        {
            return new ScriptedRunbook { Script = content };
        }

        return await CreateAzureRunbookSerializer().DeserializeAsync(content);
    }

    private RunbookSerializerBase GetSerialzerFromPath(string filePath, bool force = false)
    {
        var extension = System.IO.Path.GetExtension(filePath);

        // A path without an extension, such as "runbook", is rejected before any format is chosen.
        if (string.IsNullOrEmpty(extension))
        {
            throw new InvalidRunbookException($"The file '{filePath}' is not valid runbook file.");
        }

        // Extensions are compared in upper case, so "Deploy.GraphRunbook" and
        // "deploy.graphrunbook" both get the Azure serializer.
        switch (extension.ToUpperInvariant())
        {
            case ".GRAPHRUNBOOK":
                return CreateAzureRunbookSerializer(force);
            case ".RUNBOOK":
                return new LocalRunbookSerializer();
            case ".PS1":
                return new ScriptedRunbookSerializer(RunbookType.PowerShellWorkflow);
            case ".PY":
                return new ScriptedRunbookSerializer(RunbookType.Python3);
        }

        // Any other non-empty extension, such as .txt, is handled as a PowerShell Workflow script.
        return new ScriptedRunbookSerializer(RunbookType.PowerShellWorkflow);
    }
}
