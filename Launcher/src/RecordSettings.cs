/// <summary>
/// Holds four mutable values for a record: a name, a RecordInfo, a RecordStatus and a note. Each is
/// read and replaced through its own get and set pair, with no checks. The backing fields are
/// hidden from debugger variable views, so a debugger shows them only through these methods.
/// </summary>
internal sealed class RecordSettings {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private string name;
    
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private RecordInfo info;
    
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private RecordStatus status;
    
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private string note;
    
    public RecordSettings() {
    }
    
    public string GetName() {
        return name;
    }
    
    public void SetName(string value) {
        name = value;
    }
    
    public RecordInfo GetInfo() {
        return info;
    }
    
    public void SetInfo(RecordInfo value) {
        info = value;
    }
    
    public RecordStatus GetStatus() {
        return status;
    }
    
    public void SetStatus(RecordStatus value) {
        status = value;
    }
    
    public string GetNote() {
        return note;
    }
    
    /// <summary>
    /// Any string, including null, is stored and later returned as given.
    /// </summary>
    public void SetNote(string value) {
        note = value;
    }
}
