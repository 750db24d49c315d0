# Stand-in for Scythe.ps1, the installed app's script, which this project does not hold.
