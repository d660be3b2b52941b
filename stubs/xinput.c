/*
 * Stand-in for one XInput gamepad, so that the controller code runs on Linux; it is not a device.
 * XInputGetState answers for user 0 with what StubSetGamepad last set (buttons and triggers, with
 * a new packet number each time); other users have no controller.
 */
#include <stdint.h>

#define ERROR_DEVICE_NOT_CONNECTED 1167

typedef struct
{
    uint16_t wButtons;
    uint8_t bLeftTrigger, bRightTrigger;
    int16_t sThumbLX, sThumbLY, sThumbRX, sThumbRY;
} XINPUT_GAMEPAD;

typedef struct { uint32_t dwPacketNumber; XINPUT_GAMEPAD Gamepad; } XINPUT_STATE;

static XINPUT_STATE current;

void StubSetGamepad(uint16_t buttons, uint8_t leftTrigger, uint8_t rightTrigger)
{
    current.Gamepad.wButtons = buttons;
    current.Gamepad.bLeftTrigger = leftTrigger;
    current.Gamepad.bRightTrigger = rightTrigger;
    current.dwPacketNumber++;
}

unsigned XInputGetState(unsigned user, XINPUT_STATE *state)
{
    if (user != 0) return ERROR_DEVICE_NOT_CONNECTED;
    *state = current;
    return 0;
}
