/* Linker script of the user sequence for the K17a drive, firmware 190082 V1.2 (STM32F103RC).
   The KannMOTION Manager reads the sequence table line of MEMORY and the sequence code line after it. */
ENTRY(AppCSPS_USER_SEQ_STANDARD_1)

MEMORY
{
  MY_FLASH_CNTRL (rx) : ORIGIN = 0x0803E000, LENGTH = 16
  MY_FLASH_SPS (rx) : ORIGIN = 0x0803E010, LENGTH = 8176
  MY_RAM_SPS (rw) : ORIGIN = 0x2000B000, LENGTH = 1024
}

SECTIONS
{
  .spstable : { KEEP(*(.spstable)) } > MY_FLASH_CNTRL
  .sps : { KEEP(*(.spsinfo)) *(.text*) *(.rodata*) . = ALIGN(4); } > MY_FLASH_SPS
  .spsvar : { KEEP(*(.spsvar)) *(.data*) *(.bss*) *(COMMON) . = ALIGN(4); } > MY_RAM_SPS
  /DISCARD/ : { *(.ARM.exidx*) *(.ARM.extab*) }
}
