/// <summary>
/// Names an app's installation stages, from Installing through Ready or Failed.
/// </summary>
public enum AppInstallationStates
{
    Installing,
    Installed,
    Updating,
    Updated,
    InitializingPortfolio,
    InitializingWindow,
    Ready,
    Failed
}
