// Stand-in for the vendor's sign-in assembly, which StiStart.TryToLoadAccountsAssembly loads from
// the folder of Designer.exe. It signs nobody in and has nothing to set up.
namespace Stimulsoft.Accounts.Wpf
{
    public static class StiAccountData
    {
        public static void InitWinForms()
        {
        }
    }
}
