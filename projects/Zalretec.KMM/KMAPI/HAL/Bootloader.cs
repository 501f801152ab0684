/*
 * An article that also records the name of its file.
 */
using Zalretec.KM.Framework.Interfaces;
using System;

namespace Zalretec.KMAPI.HAL
{
    public class Bootloader : Article, IBootloader
    {
        public String FileName { get; internal set; }
	}
}
