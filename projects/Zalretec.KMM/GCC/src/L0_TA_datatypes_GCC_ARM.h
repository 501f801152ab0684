/* Basic data types of the KannMOTION firmware (GCC, ARM). */
#ifndef L0_TA_DATATYPES_GCC_ARM_H
#define L0_TA_DATATYPES_GCC_ARM_H

typedef unsigned char u8;
typedef signed char s8;
typedef unsigned short u16;
typedef signed short s16;
typedef unsigned int u32;
typedef signed int s32;

/* A byte that is read as a whole or bit by bit (inputs, outputs). */
typedef union
{
    u8 ucAllBits;
    struct
    {
        u8 b0 : 1, b1 : 1, b2 : 1, b3 : 1, b4 : 1, b5 : 1, b6 : 1, b7 : 1;
    } Bits;
} uBYTEBITS;

#endif
