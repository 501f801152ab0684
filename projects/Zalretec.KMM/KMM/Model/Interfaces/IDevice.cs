/*
 * Device contract that joins communication, article data and disposal with release state,
 * supported features and sequence snippets.
 */
using System;

using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KMM.Model.Enumerations;

namespace Zalretec.KMM.Model.Interfaces
{
    public interface IDevice : ICommunicator, IArticle, IDisposable
    {
        bool IsReleased { get; }
        FeaturesEnum SupportedFeatures { get; }
        SequenceSnippets SequenceSnippets { get; }
    }
}
