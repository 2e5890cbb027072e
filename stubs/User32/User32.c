/* Stand-in for the one user32 call FlipController makes (Windows' user32.dll is not to be had
 * here). The build compiles it into libUser32.so beside FlipController.exe, where Mono finds it for
 * [DllImport("User32")]. Nothing here sends power broadcasts, so the registration only answers a
 * non-null handle, as Windows does on success. */
void *RegisterPowerSettingNotification(void *hRecipient, const void *powerSettingGuid, int flags)
{
    return (void *)1;
}
