/* Stand-in for Windows' User32.dll, which does not exist outside Windows.
 * DraneVo calls only these two functions; both report success and do nothing else. */

int SetProcessDPIAware(void)
{
    return 1;
}

int SetForegroundWindow(int hWnd)
{
    (void)hWnd;
    return 1;
}
