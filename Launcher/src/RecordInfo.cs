/// <summary>
/// What RecordSettings holds about a record besides its name, status and note.
/// </summary>
internal sealed class RecordInfo {
}

/// <summary>
/// The state of a record held by RecordSettings; a new holder starts at the default, None.
/// </summary>
internal enum RecordStatus {
    None
}
