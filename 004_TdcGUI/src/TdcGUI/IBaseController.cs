/*
 * Contract for a controller with a write-only active flag, licensing handling and layout updating.
 */
namespace TdcGUI
{
    public interface IBaseController
    {
        bool    IsActive        { set; }
        void    HandleLicensing();
        void    UpdateLayout();
    }
}
