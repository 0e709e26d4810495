out:
	rm -rf out && cp -a stubs out
	mcs -target:winexe -r:System.Windows.Forms.dll -out:out/Launcher.exe src/Launcher.cs
	cp out/Launcher.exe out/LauncherBridge.exe

test: out
	xvfb-run -a bash tests/run.sh

.PHONY: out test
