/*
 * KannMOTION user sequence
 * Date:   $DATE
 * Author: $AUTHOR
 */
#include "L0_TA_datatypes_GCC_ARM.h"
#include "stm32f0xx.h"
#include "L0_KannMotDrvTypes.h"
#include "L2_APPC_SPS_User.h"

LOCATEVARSPS tAPPCSPS stAppCSPS;

void AppCSPS_USER_SEQ_STANDARD_1(void);
void AppCSPS_USER_SEQ_STANDARD_2(void);
void AppCSPS_USER_SEQ_ERROR(void);

/* Sequence table, the checksum is set when the sequence is programmed */
LOCATETABLESPS const tAPPCSPS_TABLE stAppCSPSTable = { AppCSPS_USER_SEQ_STANDARD_1, AppCSPS_USER_SEQ_STANDARD_2, AppCSPS_USER_SEQ_ERROR, $CHECKSUM };

/* Events of the firmware features (CAN, RS232, 100 ms) */
void AppCSPS_USER_SEQ_CAN_RX_Event(void) { mNOP(); }
void AppCSPS_USER_SEQ_CAN_TX_SynxEvent(void) { mNOP(); }
void AppCSPS_USER_SEQ_232_RX_Event(void) { mNOP(); }
void AppCSPS_USER_100ms_Event(void) { mNOP(); }

/* Version and description of the sequence */
LOCATEINFOSPS const tAPPCSPS_INFO stAppCSPSInfo = { 0x0100, "User sequence", AppCSPS_USER_SEQ_CAN_RX_Event, AppCSPS_USER_SEQ_CAN_TX_SynxEvent, AppCSPS_USER_SEQ_232_RX_Event, AppCSPS_USER_100ms_Event };

/* Sequence 1, called every 5 ms */
void AppCSPS_USER_SEQ_STANDARD_1(void)
{
	mNOP();
}

/* Sequence 2, called every 5 ms after sequence 1 */
void AppCSPS_USER_SEQ_STANDARD_2(void)
{
	mNOP();
}

/* Called when the drive reports an error */
void AppCSPS_USER_SEQ_ERROR(void)
{
	mNOP();
}
