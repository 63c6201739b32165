@echo off
rem Started by the launcher with its exe name: ends it, swaps in "<exe>.new", starts it again and deletes itself.
taskkill /f /im "%~1" >nul 2>&1
:retry
ping -n 2 127.0.0.1 >nul
move /y "%~1.new" "%~1" >nul 2>&1 || goto retry
start "" "%~1"
(goto) 2>nul & del "%~f0"
