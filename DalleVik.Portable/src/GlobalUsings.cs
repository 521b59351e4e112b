// The quantity types (Distance, Speed, Angle, Temperature, Time ...) live in Models.Units; many files name them without importing it.
global using DalleVik.Portable.Models.Units;
