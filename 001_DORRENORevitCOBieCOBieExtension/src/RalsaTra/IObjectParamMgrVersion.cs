/*
 * Contract for objects that report an integer version.
 */
namespace RalsaTra
{
    public interface IObjectParamMgrVersion
    {
        int GetVersion();
    }
}
