/*
 * Empty class; MainLayout uses it only as the type argument for its string localizer.
 */
namespace Lorlaren.Billing.Client.Global
{
    public class Resources
    {
    }
}
