/*
 * Three skin choices; Generic is the zero default value.
 */
namespace WelviMex
{
    public enum Skin { Generic, ELLATRA, GarroraGas }
}
