namespace Modules.BaseModule.ViewModels.Aud
{
    /// <summary>
    /// The curve that clicks on an audiogram store into: air conduction, bone conduction, most comfortable level or
    /// uncomfortable level.
    /// </summary>
    public enum CurveType
    {
        Ac,
        Bc,
        Mcl,
        Ucl
    }
}
