STUBS = $(wildcard stubs/*.cs)

.PHONY: build test run

build: src/Bin/Stubs.dll

src/Bin/Stubs.dll: $(STUBS)
	mkdir -p src/Bin
	mcs -target:library -out:$@ -r:System.Web -r:System.Data -r:System.Drawing -r:Mono.Data.Sqlite $(STUBS)

test: build
	dotnet test tests

run: build
	test -f src/App_Data/POS.db || sqlite3 src/App_Data/POS.db < src/App_Data/POS.sql
	mkdir -p tmp
	fastcgi-mono-server4 --applications=/:src --socket=tcp:127.0.0.1:9000 & mono=$$!; \
	nginx -p "$$PWD/" -c nginx.conf & web=$$!; \
	trap 'kill $$mono $$web' INT TERM; wait
