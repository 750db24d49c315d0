@echo off
rem Undoes Scythe's setup; the UninstallString that it writes runs this file from the install folder.
for /f "delims=" %%d in ('powershell -NoProfile -Command "[Environment]::GetFolderPath('DesktopDirectory')"') do del /f /q "%%d\Scythe.lnk" 2>nul
rem rd without /s removes the Start Menu folder only when it is empty, as the setup does.
for /f "delims=" %%d in ('powershell -NoProfile -Command "[Environment]::GetFolderPath('Programs')"') do (
  del /f /q "%%d\Scythe\Scythe.lnk" 2>nul
  rd "%%d\Scythe" 2>nul
)
reg delete "HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\Scythe" /f >nul 2>&1
rem One line, read whole before it runs, so that deleting this file with its folder ends nothing early.
cd /d "%TEMP%" & rd /s /q "%~dp0"
