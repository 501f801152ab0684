/* Types of the KannMOTION drive functions that a user sequence calls. */
#ifndef L0_KANNMOTDRVTYPES_H
#define L0_KANNMOTDRVTYPES_H

#include "L0_TA_datatypes_GCC_ARM.h"

/* Result of a drive function: eMS_OK when the drive has taken the order. */
typedef enum
{
    eMS_OK = 0,
    eMS_BUSY = 1,
    eMS_ERROR = 2
} tMS;

/* Application state. */
typedef enum
{
    App_INIT = 0,
    App_RUN_SPS = 1,
    App_STOP_SPS = 2,
    App_ERROR = 3
} tAPPSTATE;

/* Drive state (stAppCSPS.SPSUserVar.enDrvState). */
#define DrvState_RESET 0x00
#define DrvState_IDLE 0x01
#define DrvState_HOLD 0x02
#define DrvState_RELEASEDELAY 0x03
#define DrvState_ROTATE 0x10
#define DrvState_GOTOPOS 0x20
#define DrvState_DOSTOP 0x80

/* Positioning modes of GotoFuncP. */
typedef enum
{
    eGOTO_ustps = 0,
    eGOTO_um_01deg = 1,
    eGOTO_ustps_Relative = 2
} tGOTOMODE;

/* Homing modes (low nibble of enMode: digital input or torque reduction). */
typedef enum
{
    Homing_DIx_gHi_sm = 0,
    Homing_DIx_gLo_sm = 1,
    Homing_DIx_gHi_dm = 2,
    Homing_DIx_gLo_dm = 3,
    Homing_tilSTALL = 4,
    Homing_StoreHome = 99
} tHOMINGMODE;

/* Homing order, started by HomingPrepFuncP. */
typedef struct
{
    u8 enMode;
    u16 u16_Timeout_ms;
} tHOMINGCNTRL;

/* Digital outputs (stAppCSPS.SPSUserVar.u8_Dout): high side (PNP) and low side (NPN) switch of each output. */
#define SET_DO1_PNP_MSK 0x01
#define SET_DO1_NPN_MSK 0x02
#define SET_DO2_PNP_MSK 0x04
#define SET_DO2_NPN_MSK 0x08

#endif
