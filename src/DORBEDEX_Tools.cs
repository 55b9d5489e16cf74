// DORBEDEX_Tools is LBF_Tools under its other name, for every file of the game.
global using DORBEDEX_Tools = LBF_Tools;
