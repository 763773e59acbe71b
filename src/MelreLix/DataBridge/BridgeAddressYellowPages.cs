/*
 * Holds named address strings as public static fields shared across the process. They are not
 * readonly, so a value assigned anywhere is seen by every later reader.
 */
namespace LORVELOR.Guru.Framework.Base.MelreLix.DataBridge
{
    public static class BridgeAddressYellowPages
    {
        public static string Microfrontends_Observability_Authentication = "62be9b0e443d404db53239c1f54d9c13";
        public static string Microfrontends_Observability_Logs = "3982f40b523845de88ce703d98dee79e";
        public static string Microfrontends_User_Authentication = "783b60dd57934c95aca62b8306370667";
        public static string Microfrontends_Client_Authentication = "7f32af18cc3b4a919858bc95c8552b8e";
        public static string Microfrontends_Email_Authentication = "9dfbeca19f3c4b0abda18d957431f51f";
    }
}
