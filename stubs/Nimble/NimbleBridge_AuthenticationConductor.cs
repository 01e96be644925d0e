// Stand-in for EA Nimble's authentication conductors: the game's handler of login and logout events, in the three
// kinds that NimbleBridge_Identity.SetAuthenticationConductor tells apart (plain, generic with resolvers, and
// authentication-driven migration). A game subclasses one; the SDK calls it when someone logs in or out. The
// resolvers (NimbleBridge_GenericLoginResolver and the others) are defined by the game's bridge files in src/, which
// this assembly cannot name, so they arrive typed as the SafeHandle they are.
using System.Runtime.InteropServices;

public abstract class NimbleBridge_AuthenticationConductor
{
}

public abstract class NimbleBridge_PlainAuthenticationConductor : NimbleBridge_AuthenticationConductor
{
    public abstract void HandleLogin();
    public abstract void HandleLogout();
}

public abstract class NimbleBridge_GenericAuthenticationConductor : NimbleBridge_AuthenticationConductor
{
    public abstract void HandleLogin(SafeHandle genericLoginResolver);
    public abstract void HandleLogout(SafeHandle genericLogoutResolver);
}

public abstract class NimbleBridge_AuthenticationDrivenMigrationConductor : NimbleBridge_AuthenticationConductor
{
    public abstract void HandleLogin(SafeHandle migrationLoginResolver);
    public abstract void HandleLogout();
    public abstract void HandlePendingMigration(SafeHandle pendingMigrationResolver);
}
