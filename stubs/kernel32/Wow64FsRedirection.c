/*
 * Stands in for two entry points of kernel32.dll (Windows): Wow64DisableWow64FsRedirection and
 * Wow64RevertWow64FsRedirection, which turn off and restore the 32-bit file system redirection
 * of a 64-bit Windows. This system has no such redirection, so both succeed and change nothing.
 * DataInstall.exe.config maps kernel32.dll to this library for DataInstall.exe.
 */

int Wow64DisableWow64FsRedirection(void **OldValue)
{
    (void)OldValue;
    return 1;
}

int Wow64RevertWow64FsRedirection(void *OldValue)
{
    (void)OldValue;
    return 1;
}
