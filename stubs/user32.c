/*
 * Stand-in for Windows' user32 keyboard input, so that the hotkey code runs on Linux; it is not
 * Windows. It keeps the low-level keyboard hooks and a key state table, as the system does for a
 * keyboard: a key event goes to the hooks as Windows sends it (code 0, WM_KEYDOWN or WM_KEYUP, a
 * KBDLLHOOKSTRUCT), and only a key that no hook swallows changes the key state. SendInput sends
 * keyboard records the same way. GetMessage reads key events from standard input, one a line:
 * "down VK [SCAN]" or "up VK [SCAN]", in decimal. Tests press keys through StubKeyEvent.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define WM_KEYDOWN 0x100
#define WM_KEYUP 0x101
#define LLKHF_INJECTED 0x10
#define LLKHF_UP 0x80
#define INPUT_KEYBOARD 1
#define KEYEVENTF_KEYUP 2
#define MAX_HOOKS 16

typedef int (*HOOKPROC)(int code, int wParam, void *lParam);

typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef struct { uint16_t wVk, wScan; uint32_t dwFlags, time; uintptr_t dwExtraInfo; } KEYBDINPUT;
/* The start of Win32's INPUT; records are cbSize apart. */
typedef struct { uint32_t type; KEYBDINPUT ki; } INPUT;

static HOOKPROC hooks[MAX_HOOKS];
static unsigned char down[256], toggled[256];
static uint32_t scans[256], ticks;

int SetWindowsHookEx(int id, HOOKPROC proc, void *module, int thread)
{
    for (int i = 0; i < MAX_HOOKS; i++)
        if (!hooks[i]) { hooks[i] = proc; return i + 1; }
    return 0;
}

int UnhookWindowsHookEx(int hook)
{
    if (hook < 1 || hook > MAX_HOOKS || !hooks[hook - 1]) return 0;
    hooks[hook - 1] = NULL;
    return 1;
}

int CallNextHookEx(int hook, int code, int wParam, void *lParam) { return 0; }

/* Returns 1 when a hook swallowed the key. */
static int deliver(unsigned vk, unsigned scan, int up, int injected)
{
    KBDLLHOOKSTRUCT data = { vk, scan, (up ? LLKHF_UP : 0) | (injected ? LLKHF_INJECTED : 0), ++ticks, 0 };
    vk &= 0xff;
    scans[vk] = scan;
    for (int i = MAX_HOOKS - 1; i >= 0; i--)
        if (hooks[i] && hooks[i](0, up ? WM_KEYUP : WM_KEYDOWN, &data)) return 1;
    if (!up && !down[vk]) toggled[vk] ^= 1;
    down[vk] = !up;
    return 0;
}

int StubKeyEvent(unsigned vk, unsigned scan, int up) { return deliver(vk, scan, up, 0); }

short GetKeyState(uint16_t vk) { return (short)((down[vk & 0xff] ? 0x8000 : 0) | toggled[vk & 0xff]); }

short GetAsyncKeyState(uint16_t vk) { return GetKeyState(vk); }

unsigned MapVirtualKey(unsigned code, unsigned type) { return type == 0 ? scans[code & 0xff] : 0; }

unsigned SendInput(unsigned count, const void *inputs, int size)
{
    unsigned i;
    for (i = 0; i < count; i++)
    {
        const INPUT *input = (const INPUT *)((const char *)inputs + (size_t)i * size);
        if (input->type != INPUT_KEYBOARD) break;
        deliver(input->ki.wVk, input->ki.wScan, (input->ki.dwFlags & KEYEVENTF_KEYUP) != 0, 1);
    }
    return i;
}

int GetMessage(void *msg, void *window, unsigned first, unsigned last)
{
    char line[128], word[8];
    unsigned vk, scan = 0;
    while (fgets(line, sizeof line, stdin))
    {
        int n = sscanf(line, "%7s %u %u", word, &vk, &scan);
        if (n < 2 || (strcmp(word, "down") && strcmp(word, "up"))) continue;
        deliver(vk, n == 3 ? scan : 0, word[0] == 'u', 0);
        return 1;
    }
    return 0;
}
