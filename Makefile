# make test: builds the stand-ins in stubs/ and the projects, then runs every test.
# make run:  starts the board stand-in and the program; the board stops when the program exits.
STUBS = $(CURDIR)/stubs/build
STUB_ENV = LD_PRELOAD=$(STUBS)/libserialline.so LD_LIBRARY_PATH=$(STUBS)

.PHONY: stubs test run

stubs: $(STUBS)/libserialline.so $(STUBS)/libmmarm7isp.so

$(STUBS)/libserialline.so: stubs/serialline.c
	mkdir -p $(STUBS)
	gcc -shared -fPIC -O2 -Wall -o $@ $< -ldl

$(STUBS)/libmmarm7isp.so: stubs/loaders.c
	mkdir -p $(STUBS)
	gcc -shared -fPIC -O2 -Wall -o $@ $<
	ln -sf libmmarm7isp.so $(STUBS)/libmmarm7.so
	ln -sf libmmarm7isp.so $(STUBS)/libstm32.so

test: stubs
	$(STUB_ENV) xvfb-run -a dotnet test tests/CalviZo.Tests

run: stubs
	dotnet build 001_CalviZo
	python3 stubs/board.py & board=$$!; \
	$(STUB_ENV) mono 001_CalviZo/bin/Debug/net48/CalviZo.exe; \
	kill $$board
