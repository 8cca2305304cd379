/*
 * Stand-in for Windows' wintrust.dll, for running the updater under Mono on Linux.
 * Its WinVerifyTrust hands the file named in WINTRUST_DATA to `osslsigncode verify`, which checks
 * that the Authenticode digest matches and the signer's chain reaches a trusted root. The trusted
 * roots are the system's, or the PEM file that WINTRUST_CAFILE names.
 * Build: gcc -shared -fPIC -o stubs/libwintrust.so stubs/wintrust.c
 */
#include <fcntl.h>
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/wait.h>

#define WTD_CHOICE_FILE 1
#define TRUST_E_PROVIDER_UNKNOWN ((int32_t)0x800B0001)
#define TRUST_E_SUBJECT_FORM_UNKNOWN ((int32_t)0x800B0003)
#define TRUST_E_SUBJECT_NOT_TRUSTED ((int32_t)0x800B0004)

extern char **environ;

typedef struct {
    uint32_t cbStruct;
    const char *pcwszFilePath; /* Mono marshals an LPTStr field as UTF-8 here */
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
    /* The remaining fields are not read here. */
} WINTRUST_DATA;

int32_t WinVerifyTrust(void *hwnd, void *pgActionID, WINTRUST_DATA *pWVTData)
{
    (void)hwnd;
    (void)pgActionID;
    if (pWVTData == NULL || pWVTData->dwUnionChoice != WTD_CHOICE_FILE
            || pWVTData->pFile == NULL || pWVTData->pFile->pcwszFilePath == NULL)
        return TRUST_E_SUBJECT_FORM_UNKNOWN;

    const char *cafile = getenv("WINTRUST_CAFILE");
    char *argv[] = { "osslsigncode", "verify", "-in", (char *)pWVTData->pFile->pcwszFilePath,
                     "-CAfile", (char *)cafile, NULL };
    if (cafile == NULL || *cafile == '\0')
        argv[4] = NULL;

    /* osslsigncode's report is not the caller's output: it goes to /dev/null. */
    posix_spawn_file_actions_t actions;
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addopen(&actions, 1, "/dev/null", O_WRONLY, 0);
    posix_spawn_file_actions_adddup2(&actions, 1, 2);

    pid_t pid;
    int status;
    int spawned = posix_spawnp(&pid, "osslsigncode", &actions, NULL, argv, environ);
    posix_spawn_file_actions_destroy(&actions);
    if (spawned != 0 || waitpid(pid, &status, 0) != pid)
        return TRUST_E_PROVIDER_UNKNOWN;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : TRUST_E_SUBJECT_NOT_TRUSTED;
}
