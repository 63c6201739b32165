@echo off
rem Started by the launcher with its exe name: ends it, swaps in "<exe>.new", then the version it noted, starts it again and deletes itself.
:retry
ping -n 2 127.0.0.1 >nul
taskkill /f /im "%~1" >nul 2>&1
move /y "%~1.new" "%~1" >nul 2>&1 || goto retry
move /y LauncherVersion.json.new LauncherVersion.json >nul
start "" "%~1"
(goto) 2>nul & del "%~f0"
