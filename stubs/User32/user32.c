/* Stand-in for user32.dll's keyboard functions (SendInput, GetKeyState, GetAsyncKeyState): a keyboard with
   no hardware behind it, whose keys go down and up only through SendInput's keyboard events. Built into
   libuser32.so beside the program, which Mono loads for DllImport("user32.dll"). */
#include <stdint.h>

#define INPUT_KEYBOARD 1
#define KEYEVENTF_KEYUP 0x0002
#define VK_CAPITAL 0x14
#define VK_NUMLOCK 0x90
#define VK_SCROLL 0x91

/* The Win32 INPUT layout. */
typedef struct { int32_t dx, dy; uint32_t mouseData, dwFlags, time; uintptr_t dwExtraInfo; } MOUSEINPUT;
typedef struct { uint16_t wVk, wScan; uint32_t dwFlags, time; uintptr_t dwExtraInfo; } KEYBDINPUT;
typedef struct { uint32_t uMsg; uint16_t wParamL, wParamH; } HARDWAREINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; KEYBDINPUT ki; HARDWAREINPUT hi; }; } INPUT;

static unsigned char down[256], toggled[256];

/* Takes the events in order up to the first that is not a keyboard event (there is no mouse or other
   device here), and none when size is not the size of INPUT. Returns how many it took. */
uint32_t SendInput(uint32_t count, const INPUT *inputs, int32_t size)
{
    uint32_t taken = 0;
    if (size != (int32_t)sizeof(INPUT)) return 0;
    for (; taken < count && inputs[taken].type == INPUT_KEYBOARD; taken++) {
        unsigned char vk = (unsigned char)inputs[taken].ki.wVk;
        if (inputs[taken].ki.dwFlags & KEYEVENTF_KEYUP) {
            down[vk] = 0;
        } else {
            if (vk == VK_CAPITAL || vk == VK_NUMLOCK || vk == VK_SCROLL) toggled[vk] ^= 1;
            down[vk] = 1;
        }
    }
    return taken;
}

/* High bit: the key is down; low bit: the lock key is on. */
int16_t GetKeyState(int32_t vk)
{
    vk &= 0xFF;
    return (int16_t)((down[vk] ? 0x8000 : 0) | toggled[vk]);
}

/* High bit: the key is down. */
int16_t GetAsyncKeyState(int32_t vk)
{
    return down[vk & 0xFF] ? (int16_t)0x8000 : 0;
}
