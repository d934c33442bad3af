/*
 * Lets the user pick which retry figure an operand refers to. Each new choice replaces
 * `DataSource` with a fresh retry-data source whose type name matches that figure: `TimeSpan` for
 * total duration, and `int` for attempts or output count. Any other choice clears the source.
 */
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class RetryDataDataSourceViewModel : DataSourceViewModelBase<RetryDataDataSource>
    {
        private RetryDataType _retryType;

        public RetryDataDataSourceViewModel(RetryDataDataSource dataSource, IMessageService messageService) : base(dataSource, messageService)
        {
            // The initial value comes from the existing source, so the picker opens on its current
            // figure.
            RetryType = dataSource.RetryDataType;

            // `WhenAnyValue` emits the current value on subscribe. `Skip(1)` stops that first
            // emission from replacing the original source during construction.
            this.WhenAnyValue(x => x.RetryType)
                .Skip(1)
                .Subscribe(OnRetryPropertyChanged);
        }

        public RetryDataType RetryType
        {
            get => _retryType;
            set => this.RaiseAndSetIfChanged(ref _retryType, value);
        }

        private void OnRetryPropertyChanged(RetryDataType retryType)
        {
            switch (retryType)
            {
                case RetryDataType.TotalDuration:
                    DataSource = new RetryDataDataSource(retryType, typeof(TimeSpan).FullName!);
                    break;

                case RetryDataType.NumberOfAttempts:
                case RetryDataType.OutputCount:
                    DataSource = new RetryDataDataSource(retryType, typeof(int).FullName!);
                    break;

                default:
                    // An unrecognised figure leaves no data source instead of guessing a type.
                    DataSource = null!;
                    break;
            }
        }
    }
}
