using System.Runtime.InteropServices;

namespace Lannetra.Components.Telemetry.COM
{
    /// <summary>
    /// COM interface of the telemetry; Telemetry implements it explicitly.
    /// </summary>
    [ComVisible(true)]
    [Guid("7B0C2E51-3D8A-4F4C-9A61-2C5E8F1D0A11")]
    public interface ITelemetry
    {
        TelemetryState State { get; }
        bool IsAcceptingRecords { get; }
        bool IsAllOnBoard { get; set; }
        bool GetFlag(string name);
        void SetFlag(string name, bool value);
        void UseCompany(string companyId);
        void UseCompanySilent(string companyId);
        void AddRecord(Record record);
        void AddRecordCompanyIndependent(Record record);
        void AddDialogRecord(string dialogId);
        void AddMandatoryRecord(Record record);
        void AddMandatoryRecordCompanyIndependent(Record record);
    }

    [ComVisible(true)]
    [Guid("7B0C2E51-3D8A-4F4C-9A61-2C5E8F1D0A12")]
    public interface IField
    {
        string Name { get; }
        object Value { get; }
    }

    /// <summary>
    /// Aggregation for COM clients, which cannot pass a delegate.
    /// </summary>
    [ComVisible(true)]
    [Guid("7B0C2E51-3D8A-4F4C-9A61-2C5E8F1D0A13")]
    public interface IAggregateCallback
    {
        object Aggregate(object storedValue, object newValue);
    }
}
