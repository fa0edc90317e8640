/*
 * Build targets: 32-bit, 64-bit, or any CPU.
 */
namespace Garrora
{
	public enum eCPUType
	{
		bits32,
		bits64,
		anyCPU
	}
}
