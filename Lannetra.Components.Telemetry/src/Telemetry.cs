/*
 * Keeps usage telemetry in a stored data file for one process-wide instance, and offers the same
 * operations to COM clients and to .NET callers. The explicit COM interface members forward to the
 * public members, which run a matching Core method inside Wrapper.Mutex and Wrapper.Try. Each Core
 * method reads the TelemetryData property, checks the state through StateParser, changes the data
 * through TelemetryAccessor and saves it with UpdateTelemetry. GetInstance must run first to set
 * MaterialNr, Version and Storage. The company chosen by UseCompany decides whether company-bound
 * records are kept.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Lannetra.Components.Telemetry.COM;

using CultureInfo = System.Globalization.CultureInfo;

using ComInterface = Lannetra.Components.Telemetry.COM.ITelemetry;



using NativeInterface = Lannetra.Components.Telemetry.ITelemetry;

namespace Lannetra.Components.Telemetry {
    [ComVisible(true)]
    [Guid("4CA08CE9-F4F2-4347-95B5-6674FF17325B")]
    public sealed class Telemetry : ComInterface, NativeInterface {
        /// <summary>
        /// Cached data. The TelemetryData getter replaces it, and DeleteTelemetryData and a
        /// GetInstance call with a changed material number set it to null.
        /// </summary>
        private TelemetryData _telemetryData;
        /// <summary>
        /// The shared instance. The Instance property creates it lazily and
        /// DestroyTelemetryInstance clears it, so the next access builds a fresh one.
        /// </summary>
        private static Telemetry _instance;

        TelemetryState ComInterface.State {
            get {
                return State;
            }
        }

        bool ComInterface.IsAcceptingRecords {
            get {
                return IsAcceptingRecords;
            }
        }

        bool ComInterface.IsAllOnBoard {
            get {
                return IsAllOnBoard;
            }
            set {
                IsAllOnBoard = value;
            }
        }

        bool ComInterface.GetFlag(string name) {
            return GetFlag(name);
        }

        void ComInterface.SetFlag(string name, bool value) {
            SetFlag(name, value);
        }

        void ComInterface.UseCompany(string companyId) {
            UseCompany(companyId);
        }

        void ComInterface.UseCompanySilent(string companyId) {
            UseCompanySilent(companyId);
        }

        void ComInterface.AddRecord(Record record) {
            AddRecord(record);
        }

        void ComInterface.AddRecordCompanyIndependent(Record record) {
            // Passes true so the record is stored with no company id and is accepted even when no
            // company has been chosen.
            AddRecord(record, true);
        }

        void ComInterface.AddDialogRecord(string dialogId) {
            AddDialogRecord(dialogId);
        }

        void ComInterface.AddMandatoryRecord(Record record) {
            AddMandatoryRecord(record);
        }

        void ComInterface.AddMandatoryRecordCompanyIndependent(Record record) {
            AddMandatoryRecord(record, true);
        }

        /// <summary>
        /// Set by UseCompany and UseCompanySilent, and reset to null by GetInstance when the
        /// material number changes. While it is null, only company-independent records are stored.
        /// </summary>
        public string CurrentUsedCompanyId { get; private set; }

        private static bool _isProcessExitHandled;

        public Telemetry() {
            // The static handler is subscribed once per process, so the exit report is sent once.
            if (!_isProcessExitHandled) {
                AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
                _isProcessExitHandled = true;
            }
            LastDialogUsage = new Dictionary<string, DateTime>();
            // An instance made by COM works on the file of the current instance, through a storage of its own.
            if (_instance != null && _instance.Storage != null) {
                // Without a current instance that has storage, MaterialNr, Version and Storage
                // stay null and DialogRecordCoolDown stays zero.
                MaterialNr = _instance.MaterialNr;
                Version = _instance.Version;
                Storage = new TelemetryStorage(MaterialNr, _instance.Storage.Folder);
                DialogRecordCoolDown = TimeSpan.FromSeconds(2);
            }
        }

        public static Telemetry GetInstance(string materialNr, string version) {
            // The public overload passes a null directory, so the storage is built with the
            // one-argument TelemetryStorage constructor.
            return Wrapper.Mutex(() => GetInstance(materialNr, version, null));
        }

        public static Telemetry GetCurrentInstance() {
            return Wrapper.Mutex(() => _instance);
        }

        public TelemetryState State {
            get {
                return Wrapper.Try(() => {
                    return Wrapper.Mutex(() => {
                        return GetStateCore();
                    });
                }, TelemetryState.Idle);
            }
        }

        public bool IsAcceptingRecords {
            get {
                return Wrapper.Try(() => {
                    return Wrapper.Mutex(() => {
                        return GetIsAcceptingRecordsCore();
                    });
                }, false);
            }
        }

        public bool IsAllOnBoard {
            get {
                return Wrapper.Try(() => {
                    return Wrapper.Mutex(() => {
                        return GetIsAllOnBoardCore();
                    });
                }, true);
            }
            set {
                Wrapper.Try(() => {
                    Wrapper.Mutex(() => {
                        SetIsAllOnBoardCore(value);
                    });
                });
            }
        }

        public void UseCompany(string companyId) {
            Wrapper.Try(() => {
                Wrapper.Mutex(() => {
                    UseCompanyCore(companyId, true);
                });
            });
        }

        public void UseCompanySilent(string companyId) {
            Wrapper.Try(() => {
                Wrapper.Mutex(() => {
                    UseCompanyCore(companyId, false);
                });
            });
        }

        public void AddRecord(Record record, bool isCompanyIndependent) {
            Wrapper.Try(() => {
                Wrapper.Mutex(() => {
                    AddRecordCore(record, isCompanyIndependent, false);
                });
            });
        }

        public void AddRecord(Record record) {
            AddRecord(record, false);
        }

        public void AddMandatoryRecord(Record record, bool isCompanyIndependent) {
            Wrapper.Try(() => {
                Wrapper.Mutex(() => {
                    AddRecordCore(record, isCompanyIndependent, true);
                });
            });
        }

        public void AddMandatoryRecord(Record record) {
            AddMandatoryRecord(record, false);
        }

        public void AddDialogRecord(string dialogId) {
            Wrapper.Try(() => {
                Wrapper.Mutex(() => {
                    // A dialog record is a "Dialog:{id}" record whose DisplayCount field is 1 with
                    // Sum aggregation. It is company-independent when no company is set. The
                    // timestamp is updated whenever the cooldown allows the record, even if
                    // AddRecordCore then drops it, for example without user agreement. With a 2 s
                    // cooldown, a record at t=0 is kept, one at t=1 s is skipped and one at t=3 s
                    // is kept.
                    if (IsDialogRecordAllowed(dialogId)) {
                        var field = new Field("DisplayCount", 1, AggregationType.Sum);
                        var dialogRecord = new Record(string.Format(CultureInfo.InvariantCulture, "Dialog:{0}", dialogId), new[] { field });
                        AddRecord(dialogRecord, CurrentUsedCompanyId == null);
                        LastDialogUsage[dialogId] = DateTime.Now;
                    }
                });
            });
        }

        /// <summary>
        /// Passes true as the value given to Wrapper.Try. GetFlagCore also answers true whenever
        /// there is no data or records aren't being accepted.
        /// </summary>
        public bool GetFlag(string name) {
            return Wrapper.Try(() => {
                return Wrapper.Mutex(() => {
                    return GetFlagCore(name);
                });
            }, true);
        }

        public void SetFlag(string name, bool value) {
            Wrapper.Try(() => {
                Wrapper.Mutex(() => {
                    SetFlagCore(name, value);
                });
            });
        }

        internal string Version { get; private set; }
        internal string MaterialNr { get; private set; }
        internal TelemetryStorage Storage { get; private set; }
        internal TimeSpan DialogRecordCoolDown { get; set; }
        private Dictionary<string, DateTime> LastDialogUsage { get; set; }

        private static Telemetry Instance {
            // The first access runs the constructor while _instance is still null, so the
            // constructor skips copying from a current instance.
            get { return _instance ?? (_instance = new Telemetry()); }
        }

        internal TelemetryData TelemetryData {
            get {
                return Wrapper.Try(() => {
                    // A missing file always yields an empty TelemetryData(null), even if a loaded
                    // copy is cached. Otherwise the file is reloaded only when there is no cache,
                    // the cached data isn't existing, or the synchronizer reports it out of sync.
                    if (!Storage.IsTelemetryFileExisting()) {
                        _telemetryData = new TelemetryData(null);
                    } else if (_telemetryData == null
                        || !_telemetryData.IsExisting
                        || !Storage.Synchronizer.IsSynchronized()) {

                        _telemetryData = Storage.LoadTelemetryData();
                    }
                    return _telemetryData;
                }, new TelemetryData(null));
            }
        }

        internal static Telemetry GetInstance(string materialNr, string version, string directory) {
            // Switching to another material number drops the cached data and the current company
            // and restores the 2 s cooldown. The storage, material number and version are replaced
            // on every call, even for the same material number.
            if (Instance.MaterialNr != materialNr) {
                Instance._telemetryData = null;
                Instance.CurrentUsedCompanyId = null;
                Instance.DialogRecordCoolDown = TimeSpan.FromSeconds(2);
            }
            Instance.Storage = (directory != null) ? new TelemetryStorage(materialNr, directory) : new TelemetryStorage(materialNr);
            Instance.MaterialNr = materialNr;
            Instance.Version = version;

            return Instance;
        }

        internal static void DestroyTelemetryInstance() {
            _instance = null;
        }

        /// <summary>
        /// Clearing the cache after the delete makes the next TelemetryData read find no file and
        /// return empty data.
        /// </summary>
        internal void DeleteTelemetryData() {
            Storage.DeleteTelemetryData();
            _telemetryData = null;
        }

        /// <summary>
        /// Without existing data the state is Idle and StateParser isn't consulted.
        /// </summary>
        private TelemetryState GetStateCore() {
            var telemetryData = TelemetryData;
            if (!telemetryData.IsExisting) {
                return TelemetryState.Idle;
            }
            return StateParser.GetState(telemetryData);
        }

        private bool GetIsAcceptingRecordsCore() {
            var telemetryData = TelemetryData;
            return (telemetryData.IsExisting && StateParser.IsAcceptingRecords(telemetryData));
        }

        private bool GetIsAllOnBoardCore() {
            var telemetryData = TelemetryData;
            return (!telemetryData.IsExisting || TelemetryAccessor.IsAllOnBoard(telemetryData));
        }

        private void SetIsAllOnBoardCore(bool value) {
            var telemetryData = TelemetryData;
            // Once the state is Ended, the all-on-board value is no longer written.
            if (telemetryData.IsExisting && StateParser.GetState(telemetryData) != TelemetryState.Ended) {
                TelemetryAccessor.SetAllOnBoard(telemetryData, value);
                UpdateTelemetry(telemetryData);
            }
        }

        private void UseCompanyCore(string companyId, bool incrementUsageCounter) {
            if (string.IsNullOrEmpty(companyId)) {
                throw new ArgumentException("companyId is null or empty");
            }
            // Usage is counted only by UseCompany and only when the company changes.
            // UseCompany("A") twice counts once; "A", then "B", then "A" counts three times.
            // UseCompanySilent still switches the company without counting.
            if (incrementUsageCounter && companyId != CurrentUsedCompanyId) {
                var telemetryData = TelemetryData;
                if (telemetryData.IsExisting && StateParser.IsAcceptingRecords(telemetryData)) {
                    TelemetryAccessor.IncrementUsage(telemetryData, companyId);
                    UpdateTelemetry(telemetryData);
                }
            }
            CurrentUsedCompanyId = companyId;
        }

        private void AddRecordCore(Record record, bool isCompanyIndependent, bool isMandatory) {
            if (record == null) {
                throw new ArgumentNullException("record");
            }
            // Both checks throw before any data is read.
            if (!record.IsValid) {
                throw new InvalidOperationException("record is invalid");
            }

            var telemetryData = TelemetryData;
            // Mandatory records skip the user-agreement check. Every record still needs existing
            // data, a valid company state and a state that accepts records.
            if ((isMandatory || UserAgreementProvider.HasUserAgreed)
                && telemetryData.IsExisting
                && IsCompanyStateValid(isCompanyIndependent)
                && StateParser.IsAcceptingRecords(telemetryData))
            {
                // Company-independent records are stored with a null company id, even when a
                // company is set.
                string companyId = (isCompanyIndependent) ? null : CurrentUsedCompanyId;
                TelemetryAccessor.AddRecord(telemetryData, record, Version, companyId);
                UpdateTelemetry(telemetryData);
            }
        }

        private bool GetFlagCore(string name) {
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("flag name is null or empty");
            }

            var telemetryData = TelemetryData;
            // Reads as true unless data exists, records are accepted, and the stored flag is
            // false.
            return (!telemetryData.IsExisting || !StateParser.IsAcceptingRecords(telemetryData)
                || TelemetryAccessor.GetFlag(telemetryData, name));
        }

        private void SetFlagCore(string name, bool value) {
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("flag name is null or empty");
            }

            var telemetryData = TelemetryData;
            if (telemetryData.IsExisting && StateParser.IsAcceptingRecords(telemetryData)) {
                TelemetryAccessor.SetFlag(telemetryData, name, value);
                UpdateTelemetry(telemetryData);
            }
        }

        private void UpdateTelemetry(TelemetryData telemetryData) {
            // Every saved change also updates the first-used entry for the current version.
            TelemetryAccessor.UpdateFirstUsed(telemetryData, Version);
            try {
                Storage.SaveTelemetryData(telemetryData);
            } catch (Exception) {
                // When the save fails, the cache is reloaded from storage so that unsaved
                // in-memory changes are discarded, and the exception is rethrown to the caller's
                // Wrapper.Try.
                _telemetryData = Storage.LoadTelemetryData();
                throw;
            }
        }

        private bool IsCompanyStateValid(bool isCompanyIndependent) {
            // A company-bound record needs a current company.
            return isCompanyIndependent || CurrentUsedCompanyId != null;
        }

        private bool IsDialogRecordAllowed(string dialogId) {
            if (!string.IsNullOrEmpty(dialogId)) {
                if (LastDialogUsage.ContainsKey(dialogId)) {
                    // The previous display must be strictly older than the cooldown. With 2 s, a
                    // call exactly 2 s later is still skipped.
                    return (LastDialogUsage[dialogId] < DateTime.Now.Add(-DialogRecordCoolDown));
                } else {
                    return true;
                }
            }

            // Null or empty dialog ids are never recorded.
            return false;
        }

        /// <summary>
        /// Subscribed once per process by the constructor, so this runs at most once per process
        /// exit.
        /// </summary>
        private static void OnProcessExit(object sender, EventArgs e) {
            PerformLastGlobalMeasurements();
        }

        private static void PerformLastGlobalMeasurements() {
            GlobalMeasurement gm = new GlobalMeasurement();
            // Reports the status "End" for the named service through GlobalMeasurement.
            gm.ServiceStatus("Tallatix Update Service", "End");
        }
    }
}
