// Stand-in for the phone's start until src/App.xaml.cs is in src's build (Step 10): the real start is
// Program.cs, which needs App. When App compiles, Program.cs and AppDelegates.cs join the build and this
// file is deleted.
using System;

namespace Gem2Go.Host
{
    public static class NotYet
    {
        public static int Main()
        {
            Console.Error.WriteLine("The app can't start yet: App (src/App.xaml.cs) is not in src's build (see src/Gem2Go.csproj).");
            return 1;
        }
    }
}
