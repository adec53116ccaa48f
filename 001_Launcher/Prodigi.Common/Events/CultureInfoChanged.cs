namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    /// <summary>The interface language changed (payload: culture name).</summary>
    public sealed class CultureInfoChanged : CrossApplicationEvent
    {
    }
}
