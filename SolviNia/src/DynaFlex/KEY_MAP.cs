/*
 * Names sixteen one-bit flags in a 64-bit enum, one for each identifier from 2000 to 200F, so a
 * set of them fits in one Int64 mask. Each Description holds the identifier's hex text, and bit n
 * maps to "200" followed by n as a hex digit.
 */
using static System.BitConverter;
using System;
using System.ComponentModel;

namespace SolviNia.DynaFlex
{
    /// <summary>
    /// A mask of 0x401 holds DKPTM0_2000 and DKPTMA_200A, whose Descriptions are "2000" and "200A".
    /// Without a Flags attribute, ToString on such a combined value prints the number rather than
    /// the member names.
    /// </summary>
    enum KEY_MAP: Int64
    {
        [Description("2000")]
        DKPTM0_2000 = 0x0000000000000001,
        [Description("2001")]
        DKPTM1_2001 = 0x0000000000000002,
        [Description("2002")]
        DKPTM2_2002 = 0x0000000000000004,
        [Description("2003")]
        DKPTM3_2003 = 0x0000000000000008,
        [Description("2004")]
        DKPTM4_2004 = 0x0000000000000010,
        [Description("2005")]
        DKPTM5_2005 = 0x0000000000000020,
        [Description("2006")]
        DKPTM6_2006 = 0x0000000000000040,
        [Description("2007")]
        DKPTM7_2007 = 0x0000000000000080,
        [Description("2008")]
        DKPTM8_2008 = 0x0000000000000100,
        [Description("2009")]
        DKPTM9_2009 = 0x0000000000000200,
        [Description("200A")]
        DKPTMA_200A = 0x0000000000000400,
        [Description("200B")]
        DKPTMB_200B = 0x0000000000000800,
        [Description("200C")]
        DKPTMC_200C = 0x0000000000001000,
        [Description("200D")]
        DKPTMD_200D = 0x0000000000002000,
        [Description("200E")]
        DKPTME_200E = 0x0000000000004000,
        [Description("200F")]
        DKPTMF_200F = 0x0000000000008000
    }
}
