namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth
{
    /// <summary>Outcome of reading one stored copy of the trial's expiry date.</summary>
    public enum TrialDateState
    {
        NotFound,
        Loaded,
        DecryptionFailed
    }

    /// <summary>What the trial writes: a new trial (both copies), or one copy restored from the other.</summary>
    public enum TrialWriteMode
    {
        NewTrial,
        RestoreFile,
        RestoreRegistry
    }
}
