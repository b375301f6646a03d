/*
 * Base view model that loads CSV rows and maps their columns onto properties of T. OpenFile reads
 * the chosen file through SetFile, and SetData parses it into one JsonDocument per row. UpdateData
 * then rebuilds Keys from the column names and builds Mappings with one entry per property, after
 * which TryAutoMatchProperties lets derived classes prefill mappings. ImportItems runs
 * ImportItemsAsync through Busy, and derived classes read the chosen column-to-property pairs
 * through MappingDictionary or ConvertDictionary.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using Cards.Documents.Tools;
using Microsoft.Win32;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs;

public class BaseImportViewModel<T>(ILocator loc) : CardsViewModelBase(loc) {
				protected ObservableCollection<JsonDocument> _data;
				protected ObservableCollection<PropertyMapping<T>> _mappings;
				/// <summary>
				/// A derived class must set this before data is loaded, since UpdateData iterates
				/// it and a null array would throw.
				/// </summary>
				protected PropertyMappingInfo<T>[] _properties;
				protected bool _firstRowTitles = true;
				protected bool _overwriteExisting = true;
				protected string _importStatus;
				protected bool _flipAmountSign = false;
				ObservableCollection<PropertyKey> keys;

				public void ImportItems() {
								Busy(ImportItemsAsync);
								NaturalComparer nc = new();
				}

				public virtual Task ImportItemsAsync() {
								return Task.FromResult(0);
				}

				public bool FirstRowTitles {
								get => _firstRowTitles;
								set => Set(ref _firstRowTitles, value);
				}

				public bool OverwriteExisting {
								get => _overwriteExisting;
								set => Set(ref _overwriteExisting, value);
				}

				public bool FlipAmountSign {
								get => _flipAmountSign;
								set => Set(ref _flipAmountSign, value);
				}

				public string ImportStatus {
								get => _importStatus;
								set => Set(ref _importStatus, value);
				}

				/// <summary>
				/// FileShare.ReadWrite lets the method read a file that another program still has
				/// open for writing. Auto-matching runs after SetData because SetData replaces
				/// Mappings, which would discard any earlier match.
				/// </summary>
				public void SetFile(string filename) {
								using FileStream fc = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
								using StreamReader sr = new StreamReader(fc);
								string data = sr.ReadToEnd();
								SetData(data);
								TryAutoMatchProperties();
								return;
				}

				/// <summary>
				/// Match any found columns
				/// </summary>
				public virtual void TryAutoMatchProperties() {
				}

				public void SetData(string data) {
								// FirstRowTitles is read only here, so changing it later has no
								// effect until the data is set again.
								IEnumerable<JsonDocument> set = new CSVData(data, FirstRowTitles).SplitData();
								UpdateData(set);
				}

				public void OpenFile() {
								string ext = "csv";
								OpenFileDialog of = new OpenFileDialog() {
												DefaultExt = ext,
												Filter = $"CSV files (*.{ext})|*.{ext}|All files (*.*)|*.*",
												FilterIndex = 1
								};
								// A cancelled dialog does nothing. Read or parse errors go to
								// Locator.SendError instead of propagating.
								if (of.ShowDialog().GetValueOrDefault()) {
												try {
																SetFile(of.FileName);
												}
												catch (Exception e) {
																Locator.SendError(e);
												}
								}
				}

				public void UpdateData(IEnumerable<JsonDocument> items) {
								UpdateKeys(items);
								Data = new ObservableCollection<JsonDocument>(items);
								Mappings = new();
								foreach (var p in Properties) {
												Mappings.Add(new PropertyMapping<T>(p));
								}
				}

				public void UpdateKeys(IEnumerable<JsonDocument> items) {
								// Keys holds each property name found in any row once, so a column
								// missing from some rows still appears.
								Keys = new(items.SelectMany(it => ReflectionEX.Properties(it).Select(p => p.Name)).Distinct().Select(s=>new PropertyKey(s)));
				}

				protected IDictionary<string, (string Property, Action<T, object?>)> ConvertDictionary() {
								return MappingDictionary.ToDictionary(r => r.Key, r => (r.Value.Property, r.Value.GetSetMethod()));
				}

				public ObservableCollection<PropertyKey> Keys {
								get => keys;
								set => Set(ref keys, value);
				}

				public IEnumerable<PropertyMappingInfo<T>> Properties => _properties;

				/// <summary>
				/// Mappings with an empty MapKey are skipped, and two mappings with the same MapKey
				/// make ToDictionary throw.
				/// </summary>
				protected IDictionary<string, PropertyMappingInfo<T>> MappingDictionary => Mappings.Where(m => m.MapKey.NotEmpty()).ToDictionary(m => m.MapKey, m => m.Property);

				public ObservableCollection<JsonDocument> Data {
								get => _data;
								private set => Set(ref _data, value);
				}

				public ObservableCollection<PropertyMapping<T>> Mappings {
								get => _mappings;
								set => Set(ref _mappings, value);
				}
}

public class PropertyKey(string key) {
				public string Key { get; set; } = key;
}
