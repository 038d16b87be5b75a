/* Stand-in for the two user32.dll calls that SetupForm declares, built as libuser32.so on
 * non-Windows systems. Without a Windows window manager nothing moves on it: the calls only
 * succeed, so dragging the borderless window no longer throws under Mono. */
int ReleaseCapture(void)
{
    return 1;
}

int SendMessage(void *hWnd, int msg, int wParam, int lParam)
{
    return 0;
}
