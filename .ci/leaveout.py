#!/usr/bin/env python3
"""Shrink-or-grow the leave-out list of a csproj until it builds.
usage: leaveout.py path/to/X.csproj [--reset]
Entries are kept between the markers <!-- leave-out:begin --> and <!-- leave-out:end -->.
Entries whose reason doesn't start with 'does not compile yet' are kept as they are (repeats, foreign code)."""
import re, subprocess, sys, os
proj = os.path.abspath(sys.argv[1]); d = os.path.dirname(proj)
reset = '--reset' in sys.argv
BEGIN, END = '<!-- leave-out:begin -->', '<!-- leave-out:end -->'
def read():
    return open(proj).read()
def parse(t):
    m = re.search(re.escape(BEGIN)+r'(.*?)'+re.escape(END), t, re.S)
    ent = {}
    if m:
        for kind, path, reason in re.findall(r'<(Compile|EmbeddedResource) Remove="([^"]+)"\s*/>\s*<!-- (.*?) -->', m.group(1), re.S):
            ent[path] = (kind, reason)
    return ent
def write(ent):
    t = read()
    line = lambda p,k,r: f'    <{k} Remove="{p}" /> <!-- {r} -->'
    perm = "\n".join(line(p,k,r) for p,(k,r) in sorted(ent.items()) if not r.startswith('does not compile yet'))
    pend = "\n".join(line(p,k,r) for p,(k,r) in sorted(ent.items()) if r.startswith('does not compile yet'))
    block = (f'{BEGIN}\n  <ItemGroup Label="Leave-out list: first-commit files not in the build, each with why">\n{perm}\n  </ItemGroup>\n'
             f'  <ItemGroup Label="Leave-out list, pending: first-commit files that do not compile yet" Condition="{COND}">\n{pend}\n  </ItemGroup>\n  {END}')
    if BEGIN in t:
        t = re.sub(re.escape(BEGIN)+r'.*?'+re.escape(END), lambda m: block, t, flags=re.S)
    else:
        t = t.replace('</Project>', '  '+block+'\n\n</Project>')
    open(proj,'w').write(t)
COND = "'$(FullBuild)' != 'true'"
def esc(s): return s.replace('--','-')
def build():
    r = subprocess.run(['dotnet','build',proj,'-nologo','-v:q','-clp:NoSummary','-p:TreatWarningsAsErrors=false'], capture_output=True, text=True)
    errs = {}
    for line in r.stdout.splitlines():
        m = re.match(r'\s*([^\s(:][^(:]*?)(?:\((\d+),\d+\))?\s*:\s*(?:XamlC |XamlG )?error\s+(\w+)?:?\s*(.*?)\s*\[(.+?)\]\s*$', line)
        if not m: continue
        f, _, code, msg, p = m.groups()
        if os.path.abspath(p) != proj: continue
        if not f.startswith('/'): f = os.path.join(d, f)
        errs.setdefault(f, f"{code or ''} {msg}".strip())
    return r.returncode, errs, r.stdout
def rel(f):
    f = os.path.abspath(f)
    if '/obj/' in f and f.endswith('.xaml.g.cs'):
        f = f.split('/obj/')[0] + '/' + re.sub(r'^[^/]+/[^/]+/', '', f.split('/obj/')[1])[:-5]
    return os.path.relpath(f, d)
ent = parse(read())
if reset:
    ent = {p:v for p,v in ent.items() if not v[1].startswith('does not compile yet')}
write(ent)
for it in range(60):
    rc, errs, out = build()
    if rc == 0 and not errs:
        print(f"clean after {it} rounds; {len(ent)} entries"); break
    if not errs:
        print(out[-3000:]); sys.exit(1)
    for f, msg in errs.items():
        r = rel(f)
        if not os.path.exists(os.path.join(d, r)):
            print("error outside project files:", f, msg); continue
        reason = 'does not compile yet: ' + esc(msg[:110])
        paths = [r]
        if r.endswith('.xaml.cs'): paths.append(r[:-3])
        elif r.endswith('.xaml'): paths.append(r + '.cs')
        for p in paths:
            if os.path.exists(os.path.join(d, p)) and p not in ent:
                ent[p] = ('EmbeddedResource' if p.endswith('.xaml') else 'Compile', reason)
    write(ent)
    print(f"round {it}: {len(errs)} files with errors; {len(ent)} entries")
