namespace SolviNia.Common
{
    /// <summary>
    /// Messages of the key service; DynaFlexModel imports it and uses none yet.
    /// </summary>
    public static class RCServiceMessages
    {
    }
}
