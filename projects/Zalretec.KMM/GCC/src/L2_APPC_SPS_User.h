/* Interface between the KannMOTION firmware and the user sequence (SPS). */
#ifndef L2_APPC_SPS_USER_H
#define L2_APPC_SPS_USER_H

#include "L0_TA_datatypes_GCC_ARM.h"
#include "L0_KannMotDrvTypes.h"

#define mNOP() __asm volatile ("nop")

/* Placement in the sequence memory (see the linker script). */
#define LOCATEVARSPS __attribute__((section(".spsvar")))
#define LOCATETABLESPS __attribute__((section(".spstable"), used))
#define LOCATEINFOSPS __attribute__((section(".spsinfo"), used))

/* Values of the drive for the sequence, updated by the firmware every 5 ms. */
typedef struct
{
    tAPPSTATE enAppState;
    u8 enDrvState;
    uBYTEBITS u8_Din;
    uBYTEBITS u8_DinChange;
    uBYTEBITS u8_Dout;
    u8 u8_StepChain[4];
    u16 u16_Timer5ms[4];
    s32 i32_ActualPos_um_01deg;
    s32 i32_PosVAR_um_01deg[4];
    union
    {
        struct
        {
            u16 u16_Ain0to24_8d86mVpE;
        } K17a;
        u32 u32_Raw[2];
    } KxxFlexUser;
} tAPPCSPS_USERVAR;

/* Drive functions the sequence calls. */
typedef struct
{
    tMS (*RotateFuncP)(s32 s32_Speed_01rpm);
    tMS (*GotoFuncP)(s32 s32_Position, tGOTOMODE enMode);
    tMS (*HomingPrepFuncP)(s8 s8_Speed);
    tMS (*DrvChgSetting)(u8 u8_Id, u32 u32_Value);
    tMS (*DrvSetMaxSpeed)(u8 u8_Percent);
} tAPPCSPS_CALLFUNCTIONS;

/* Everything the firmware gives the sequence. */
typedef struct
{
    tAPPCSPS_USERVAR SPSUserVar;
    tAPPCSPS_CALLFUNCTIONS SPSCallFunctions;
    tHOMINGCNTRL *pHomingCntrl;
} tAPPCSPS;

/* First line of the sequence flash: the user sequences and the checksum over the sequence flash. */
typedef struct
{
    void (*pStandard1)(void);
    void (*pStandard2)(void);
    void (*pError)(void);
    u32 u32_Checksum;
} tAPPCSPS_TABLE;

/* Version, description and events of the sequence, at the start of the sequence code. */
typedef struct
{
    u16 u16_Version;
    char ac_Description[30];
    void (*pCanRx)(void);
    void (*pCanTxSync)(void);
    void (*pRs232Rx)(void);
    void (*p100ms)(void);
} tAPPCSPS_INFO;

#endif
