@echo off
rem Make template of the user sequence (Windows): the KannMOTION Manager fills in the placeholders, writes make.bat
rem and runs it in this folder. Builds src\Sequence.c into SPS_Sequence.hex with the GNU Arm Embedded toolchain.
arm-none-eabi-gcc.exe -mcpu=$PROCESSOR_TYPE$ -mthumb -Os -ffreestanding -nostdlib -Isrc $USER_DEFINES$ -T $LINKER_SCRIPT$ -o SPS_Sequence.elf src\Sequence.c -lgcc || exit /b 1
arm-none-eabi-objcopy.exe -O ihex SPS_Sequence.elf SPS_Sequence.hex
