namespace Lannetra.Components.Telemetry
{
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
        void AddRecord(Record record, bool isCompanyIndependent);
        void AddMandatoryRecord(Record record);
        void AddMandatoryRecord(Record record, bool isCompanyIndependent);
        void AddDialogRecord(string dialogId);
    }

    public interface IField
    {
        string Name { get; }
        object Value { get; }
        int AggregationCount { get; }
    }

    public enum TelemetryState
    {
        Idle,
        New,
        InProgress,
        AboutToEnd,
        Ended
    }

    internal enum TemporalRelation
    {
        Before,
        Within,
        After
    }
}
