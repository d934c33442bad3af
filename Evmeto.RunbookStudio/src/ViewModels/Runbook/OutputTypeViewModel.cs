/*
 * Builds a lazily loaded tree of a type's properties for display. A node with properties starts
 * with one placeholder child so the view shows an expander; the first time IsExpanded turns true
 * the placeholder is replaced by the real properties, each turned into a child node whose type
 * information comes from TypeInfoHelper. Each node also records a dotted OutputPath built from the
 * root's children down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class OutputTypeViewModel : ReactiveObject, IDisposable
    {
        private readonly ReadOnlyObservableCollection<OutputTypeViewModel> _properties;
        private readonly BasicTypeInfo _basicTypeInfo;
        private readonly CompositeDisposable _cleanUp;
        private bool _isExpanded;
        private bool _isLoaded;

        public OutputTypeViewModel(string name,
                                   BasicTypeInfo dataType,
                                   OutputTypeViewModel parent = null)
        {
            Name = EnsureArg.IsNotNullOrEmpty(name);
            _basicTypeInfo = EnsureArg.IsNotNull(dataType);
            Parent = parent;
            // Example: a root node has an empty path, its child Items gets "Items", and that
            // child's child Count gets "Items.Count".
            OutputPath = parent == null ? string.Empty : parent.IsRoot ? name : $"{parent.OutputPath}.{name}";

            var sourceList = new SourceList<BasicPropertyInfo>();
            if (_basicTypeInfo.Properties.Any())
            {
                // The placeholder goes through the same Transform, so it becomes a real child node
                // with string type information until the first expansion discards it.
                sourceList.Add(new BasicPropertyInfo("Dummy", typeof(string))); // Populate the properties list to show the expander icon initially.
            }

            // DisposeMany disposes child nodes as they leave the list, so the placeholder node's
            // own subscriptions end when it is cleared.
            IDisposable propertiesSubscription = sourceList.Connect()
                                               .Transform(x =>
                                                          {
                                                              BasicTypeInfo propertyType = TypeInfoHelper.GetTypeInformation(x.PropertyType);
                                                              return new OutputTypeViewModel(x.Name, propertyType, this);
                                                          })
                                               .ObserveOn(RxApp.MainThreadScheduler)
                                               .Bind(out _properties)
                                               .DisposeMany()
                                               .Subscribe();

            // Runs only on the first expansion; _isLoaded stops later expand and collapse cycles
            // from reloading, and Edit swaps placeholder for properties in a single change set.
            this.WhenAnyValue<OutputTypeViewModel, bool>(x => x.IsExpanded)
                .Where(x => x && !_isLoaded)
                .Subscribe(a =>
                           {
                               sourceList.Edit(innerList =>
                                               {
                                                   innerList.Clear();
                                                   innerList.AddRange(_basicTypeInfo.Properties);
                                               });
                               _isLoaded = true;
                           });

            _cleanUp = new CompositeDisposable(sourceList, propertiesSubscription);
        }

        public OutputTypeViewModel Parent { get; }
        public string Name { get; }
        public string TypeName => _basicTypeInfo.FullName;
        public string OutputPath { get; }
        /// <summary>
        /// A node counts as root when its path is empty, which the constructor gives only to nodes
        /// without a parent.
        /// </summary>
        public bool IsRoot => OutputPath.IsNullOrEmpty();

        public bool IsExpanded
        {
            get => _isExpanded; 
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }

        public ReadOnlyObservableCollection<OutputTypeViewModel> Properties => _properties;

        /// <summary>
        /// Static lookup of a type's properties by name, independent of any node.
        /// </summary>
        public static IEnumerable<BasicPropertyInfo> ListProperties(string typeName)
        {
            BasicTypeInfo typeInfo = TypeInfoHelper.GetTypeInformation(typeName);
            return typeInfo.Properties;
        }

        public void Dispose()
        {
            _cleanUp.Dispose();
        }
    }
}
