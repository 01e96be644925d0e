/* Stand-in for EA Nimble's native libraries NimbleCInterface and NimblePlugin (one object, built under both names by
   Nimble.targets): every entry point that the game's Nimble bridge files (src/win32/src, src/plugins/nimble_plugin/
   wrapper/cs) and stubs/Nimble/NimbleBridge_Authenticator.cs DllImport, answering as a Nimble with no one logged in:
   no authenticators, persona, pid or user info (null strings, empty lists), and no login, so the conductors, resolvers
   and callbacks that a login would bring never come. Marshalling: string = const char * (returned strings are NULL,
   since .NET frees what it is given), IntPtr and SafeHandle = void *, bool = int, long = int64_t. */
#include <stdint.h>
#include <stdlib.h>

static const char *empty_list[] = { NULL };   /* a NULL-terminated list (of ids, or of key/value pairs) with no entries */
static int auto_refresh = 1;

#define NO_STRING(name) const char *name(void *wrapper) { return NULL; }
#define NOTHING(name) void name(void *wrapper) {}
#define NO_IDS(name) const char **name(void *wrapper) { return empty_list; }
#define NO_CALLBACK(name) void name(void *wrapper, void *callback) {}
#define NO_RESOLVER(name) void name(void *callback, void **resolver) { *resolver = NULL; }

/* Identity (NimbleBridge_Identity_c.cs, NimbleBridge_Authenticator.cs) */
void **NimbleBridge_Identity_getAuthenticators(void) { return calloc(1, sizeof(void *)); }
void **NimbleBridge_Identity_getLoggedInAuthenticators(void) { return calloc(1, sizeof(void *)); }
void NimbleBridge_IdentityAuthenticator_deleteAuthenticatorArray(void **list) { free(list); }
NOTHING(NimbleBridge_IdentityAuthenticator_dispose)
void *NimbleBridge_Identity_getAuthenticatorById(const char *authenticatorId) { return NULL; }
int NimbleBridge_Identity_getState(void) { return 0; }   /* NIMBLE_IDENTITY_READY */
void NimbleBridge_Identity_setAutoRefreshFlag(int enable) { auto_refresh = enable; }
int NimbleBridge_Identity_getAutoRefreshFlag(void) { return auto_refresh; }
const char **NimbleBridge_Identity_getPidMap(void) { return empty_list; }
void NimbleUnity_Identity_requestServerAuthCodeForLegacyOriginToken(const char *ocsToken, const char *serverId, const char *scope, void *callback) {}
void NimbleUnity_Identity_setAuthenticationConductor_plain(void *loginCallback, void *logoutCallback) {}
void NimbleUnity_Identity_setAuthenticationConductor_generic(void *loginCallback, void *logoutCallback) {}
void NimbleUnity_Identity_setAuthenticationConductor_migration(void *loginCallback, void *logoutCallback, void *pendingMigrationCallback) {}
NO_RESOLVER(NimbleUnity_Identity_GenericLoginCallback_getData)
NO_RESOLVER(NimbleUnity_Identity_GenericLogoutCallback_getData)
NO_RESOLVER(NimbleUnity_Identity_AuthenticationLoginCallback_getData)
NO_RESOLVER(NimbleUnity_Identity_AuthenticationPendingMigrationCallback_getData)

/* Persona (NimbleBridge_Identity+Persona.cs) */
NOTHING(NimbleBridge_IdentityPersona_deletePersonaArray)
NOTHING(NimbleBridge_IdentityPersona_dispose)
int NimbleBridge_IdentityPersona_isNull(void *wrapper) { return 1; }
int64_t NimbleBridge_IdentityPersona_getPersonaId(void *wrapper) { return 0; }
NO_STRING(NimbleBridge_IdentityPersona_getPid)
NO_STRING(NimbleBridge_IdentityPersona_getDisplayName)
NO_STRING(NimbleBridge_IdentityPersona_getName)
NO_STRING(NimbleBridge_IdentityPersona_getNamespaceName)
int NimbleBridge_IdentityPersona_isVisible(void *wrapper) { return 0; }
NO_STRING(NimbleBridge_IdentityPersona_getDateCreated)
NO_STRING(NimbleBridge_IdentityPersona_getLastAuthenticated)
int NimbleBridge_IdentityPersona_getStatus(void *wrapper) { return 0; }             /* PERSONA_STATUS_NONE */
int NimbleBridge_IdentityPersona_getStatusReasonCode(void *wrapper) { return 0; }   /* PERSONA_STATUS_REASON_CODES_NONE */
int NimbleBridge_IdentityPersona_getShowPersona(void *wrapper) { return 0; }        /* PERSONA_PRIVACY_LEVEL_NONE */
double NimbleBridge_IdentityPersona_getExpiryTime(void *wrapper) { return 0.0; }

/* PidInfo (NimbleBridge_Identity+PidInfo.cs) */
NOTHING(NimbleBridge_IdentityPidInfo_dispose)
int NimbleBridge_IdentityPidInfo_isNull(void *wrapper) { return 1; }
NO_STRING(NimbleBridge_IdentityPidInfo_getPid)
NO_STRING(NimbleBridge_IdentityPidInfo_getStrength)
NO_STRING(NimbleBridge_IdentityPidInfo_getDateOfBirth)
NO_STRING(NimbleBridge_IdentityPidInfo_getCountry)
NO_STRING(NimbleBridge_IdentityPidInfo_getLanguage)
NO_STRING(NimbleBridge_IdentityPidInfo_getLocale)
NO_STRING(NimbleBridge_IdentityPidInfo_getStatus)
NO_STRING(NimbleBridge_IdentityPidInfo_getReasonCode)
NO_STRING(NimbleBridge_IdentityPidInfo_getTermsOfServiceVersion)
NO_STRING(NimbleBridge_IdentityPidInfo_getDateCreated)
NO_STRING(NimbleBridge_IdentityPidInfo_getDateModified)
NO_STRING(NimbleBridge_IdentityPidInfo_getLastAuthenticationDate)
NO_STRING(NimbleBridge_IdentityPidInfo_getRegistrationSource)
NO_STRING(NimbleBridge_IdentityPidInfo_getAuthenticationSource)
NO_STRING(NimbleBridge_IdentityPidInfo_getAnonymousPid)
double NimbleBridge_IdentityPidInfo_getExpiryTime(void *wrapper) { return 0.0; }

/* UserInfo (NimbleBridge_Identity+UserInfo.cs) */
NOTHING(NimbleBridge_IdentityUserInfo_dispose)
int NimbleBridge_IdentityUserInfo_isNull(void *wrapper) { return 1; }
NO_STRING(NimbleBridge_IdentityUserInfo_getPid)
NO_STRING(NimbleBridge_IdentityUserInfo_getUsername)
NO_STRING(NimbleBridge_IdentityUserInfo_getDisplayName)
NO_STRING(NimbleBridge_IdentityUserInfo_getEmail)
NO_STRING(NimbleBridge_IdentityUserInfo_getDateOfBirth)
NO_STRING(NimbleBridge_IdentityUserInfo_getAvatarUrl)

/* Login parameters (NimbleBridge_LoginParams_c.cs): no login entry point takes them, so none is made (a NULL handle,
   which SafeHandle never releases) */
void *NimbleBridge_IdentityLoginParams_LoginParams(void) { return NULL; }
void *NimbleBridge_IdentityLoginParams_LoginParamsOriginCredential(const char *username, const char *password) { return NULL; }
void *NimbleBridge_IdentityLoginParams_LoginParamsOriginAuthCode(const char *authCode) { return NULL; }
void *NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect(void) { return NULL; }
void *NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect_permissions(const char **permissions) { return NULL; }
void *NimbleBridge_IdentityLoginParams_LoginParamsFacebookAccessToken(const char *token, double expiryDate) { return NULL; }
NOTHING(NimbleBridge_IdentityLoginParams_dispose)

/* Resolvers (only a login hands them out, so none exists) */
NOTHING(NimbleBridge_GenericLoginResolver_dispose)
NO_IDS(NimbleBridge_GenericLoginResolver_getLoggedInAuthenticatorIds)
NO_STRING(NimbleBridge_GenericLoginResolver_getLoggingInAuthenticatorId)
NOTHING(NimbleBridge_GenericLoginResolver_highlight)
NOTHING(NimbleBridge_GenericLoginResolver_ignore)
NO_CALLBACK(NimbleUnity_GenericLoginResolver_switchAuthenticators)
NOTHING(NimbleBridge_GenericLogoutResolver_dispose)
NO_IDS(NimbleBridge_GenericLogoutResolver_getStillLoggedInAuthenticatorIds)
NO_STRING(NimbleBridge_GenericLogoutResolver_getLoggingOutAuthenticatorId)
void NimbleBridge_GenericLogoutResolver_resolve(void *wrapper, const char *mainAuthenticatorId) {}
NOTHING(NimbleBridge_MigrationLoginResolver_dispose)
NO_IDS(NimbleBridge_MigrationLoginResolver_getLoggedInAuthenticatorIds)
NO_STRING(NimbleBridge_MigrationLoginResolver_getLoggingInAuthenticatorId)
NO_CALLBACK(NimbleUnity_MigrationLoginResolver_migrate)
NO_CALLBACK(NimbleUnity_MigrationLoginResolver_switchAuthenticators)
NOTHING(NimbleBridge_MigrationLoginResolver_ignore)
NOTHING(NimbleBridge_MigrationLogoutResolver_dispose)
NO_IDS(NimbleBridge_MigrationLogoutResolver_getStillLoggedInAuthenticatorIds)
NO_STRING(NimbleBridge_MigrationLogoutResolver_getLoggingOutAuthenticatorId)
void NimbleBridge_MigrationLogoutResolver_resolve(void *wrapper, const char *mainAuthenticatorId) {}
NOTHING(NimbleBridge_PendingMigrationResolver_dispose)
NO_STRING(NimbleBridge_PendingMigrationResolver_getMigrationSourceAuthenticatorId)
NO_STRING(NimbleBridge_PendingMigrationResolver_getMigrationTargetAuthenticatorId)
NO_CALLBACK(NimbleUnity_PendingMigrationResolver_resume)

/* In-app messages (NimbleBridge_InAppMessage.cs): there are none to show */
void NimbleBridge_InAppMessage_showInAppMessage(void) {}
