/* Processor definitions used by user sequences (Cortex-M). */
#ifndef STM32F0XX_H
#define STM32F0XX_H

#define __IO volatile
#define __NOP() __asm volatile ("nop")

#endif
